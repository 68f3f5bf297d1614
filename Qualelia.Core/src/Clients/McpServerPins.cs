/*
 * Records what a server is pinned to serve and compares pins by value. Equality is written out
 * because the record's generated one would compare the vault list by reference, so two pins built
 * from separate but identical lists would differ. AllVaults is an init property kept apart from
 * the vault list, which is how EveryVault differs from None by that flag alone.
 */
namespace Qualelia.Core.Clients;

/// <summary>
/// What each server is told to serve, sent as environment variables in the entry.
/// </summary>
/// <param name="VaultPaths">
/// The vaults to serve — none of them secret, only where they are. Empty means the
/// default vault.
/// </param>
/// <param name="AuditLogPath">The audit log. Absent means at the default vault.</param>
/// <param name="ApproverName">
/// The approver shown on the consent prompt. Absent means the operating-system user.
/// </param>
public sealed record McpServerPins(
    IReadOnlyList<string> VaultPaths, string? AuditLogPath, string? ApproverName)
{
    /// <summary>
    /// Nothing pinned: the default vault, the default log, the operating-system user.
    /// </summary>
    public static McpServerPins None { get; } = new([], null, null);

    /// <summary>Every vault instead of the open one, at the defaults otherwise.</summary>
    public static McpServerPins EveryVault { get; } = None with { AllVaults = true };

    /// <summary>
    /// Whether every vault is served, not the open one. Sent as its own variable,
    /// distinct from an empty <see cref="VaultPaths"/>, which means the default one.
    /// </summary>
    public bool AllVaults { get; init; }

    /// <summary>Equal when every pin matches, the vaults compared in order.</summary>
    public bool Equals(McpServerPins? other) =>
        other is not null
        && AllVaults == other.AllVaults
        && VaultPaths.SequenceEqual(other.VaultPaths, StringComparer.Ordinal)
        && string.Equals(AuditLogPath, other.AuditLogPath, StringComparison.Ordinal)
        && string.Equals(ApproverName, other.ApproverName, StringComparison.Ordinal);

    /// <summary>
    /// The vault list adds only its count to the hash, so two pins with different vaults but the
    /// same count hash alike and Equals tells them apart. Equal pins always share every hashed
    /// part, which keeps the hash consistent with Equals.
    /// </summary>
    public override int GetHashCode() =>
        HashCode.Combine(AllVaults, VaultPaths.Count, AuditLogPath, ApproverName);
}
