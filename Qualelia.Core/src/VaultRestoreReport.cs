/*
 * Reports the three backups involved in a restore. Unflushed is false unless it is set at
 * construction.
 */
namespace Qualelia.Core;

/// <summary>
///     The outcome of restoring a vault from a backup.
/// </summary>
public sealed record VaultRestoreReport(VaultBackup Restored, VaultBackup Preserved, VaultBackup AlreadyKeptAs)
{
    public bool Unflushed { get; init; }
}
