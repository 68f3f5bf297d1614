/*
 * Reads each entry's password estimate, digest, expiry and exclusion flag from the vault and turns
 * them into weak, reused or expired findings. Check groups every digest once, then walks the
 * unexcluded entries, appending each entry's findings in that fixed order and marking the entry
 * strong only when it produced none. A finding's Key ties it to a stored Dismissal, and an expired
 * finding's key carries the expiry instant in round-trip form. Scan is Check with the strong set
 * dropped.
 */
using System.Globalization;

namespace Qualelia.Core.Recommendations;

/// <summary>
/// An entry whose password deserves a second look.
/// </summary>
/// <param name="Entry">The entry, named as every other flow names one.</param>
/// <param name="EntryUuid">The entry's UUID, as a lowercase 32-hex string - the exact form a <see cref="Dismissal"/> stores.</param>
/// <param name="Problem">What about it is wrong.</param>
/// <param name="SharedWith">Every other entry sharing this password; empty unless that is the problem.</param>
/// <param name="ExpiredUtc">When the password expired, Utc; <c>null</c> unless that is the problem.</param>
public sealed record PasswordFinding(
    EntryName Entry,
    string EntryUuid,
    PasswordProblem Problem,
    IReadOnlyList<EntryName> SharedWith,
    DateTimeOffset? ExpiredUtc)
{
    /// <summary>
    /// The dismissal key - what a dismissal of this finding records in its <c>Key</c> column.
    /// A weak or reused finding names its problem class; an expired finding names the instant it expired, so a new expiry
    /// instant changes its key.
    /// </summary>
    public string Key => Problem switch
    {
        PasswordProblem.Weak => "weak",
        PasswordProblem.Reused => "reused",
        _ => string.Create(CultureInfo.InvariantCulture, $"expired@{ExpiredUtc?.UtcDateTime:O}"),
    };
}

/// <summary>
/// What the health check found, beyond the findings themselves.
/// </summary>
/// <param name="Findings">The findings for every unexcluded record.</param>
/// <param name="StrongUuids">Every unexcluded record whose estimate reaches <see cref="PasswordHealthCheck.StrongBits"/> and that states no finding.</param>
public sealed record PasswordHealthReport(
    IReadOnlyList<PasswordFinding> Findings,
    IReadOnlySet<string> StrongUuids);

/// <summary>
/// Names the passwords that deserve a second look - deterministic: no clock beyond the one <paramref name="now"/> supplies.
/// <para>
/// This is detection only: <see cref="Check"/> returns every detected finding and touches nothing; dismissals are applied
/// elsewhere.
/// </para>
/// </summary>
public static class PasswordHealthCheck
{
    /// <summary>
    /// The entropy at which an entry's own password is strong, bits - the one number every surface compares against, named.
    /// </summary>
    public const uint StrongBits = 64;

    /// <summary>
    /// Every entry's own password health: weak below <see cref="StrongBits"/>, reused against any other entry's,
    /// expired at or before <paramref name="now"/>.
    /// <para>
    /// Reused is symmetric - finding <c>A</c> means "<c>A</c>'s password is shared with <c>B</c>", and <c>B</c> gets its own
    /// finding for the same password - because each entry's finding is that entry's fact about itself. Comparison is by
    /// digest, ordinal.
    /// </para>
    /// </summary>
    public static IReadOnlyList<PasswordFinding> Scan(Vault vault, DateTimeOffset now) =>
        Check(vault, now).Findings;

    /// <summary>
    /// Every detected finding and the strong set, each computed once.
    /// </summary>
    /// <param name="vault">The open vault.</param>
    /// <param name="now">The current Utc clock reading.</param>
    public static PasswordHealthReport Check(Vault vault, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(vault);
        var candidates = vault.ReadPasswordHealth();
        // The lookup covers every record with a digest, excluded ones included, so an excluded
        // entry still appears as a sharer of an unexcluded one; a record without a digest is never
        // compared.
        var withDigests = candidates.Where(item => item.Digest is not null);
        var byDigest = withDigests.ToLookup(item => item.Digest!, StringComparer.Ordinal);
        var findings = new List<PasswordFinding>();
        var strong = new HashSet<string>(StringComparer.Ordinal);
        foreach (var item in candidates.Where(candidate => !candidate.Excluded))
        {
            // A null estimate matches neither this pattern nor the strong test below, so such an
            // entry is never weak and never strong.
            if (item.Bits is < StrongBits)
                findings.Add(new(item.Entry, item.Uuid, PasswordProblem.Weak, [], null));
            if (item.Digest is { } digest)
            {
                // The item itself is dropped by reference, leaving only the others: with three
                // entries sharing one digest, each gets a reused finding that lists the other two.
                var sharers = byDigest[digest].Where(other => !ReferenceEquals(other, item)).Select(other => other.Entry).ToList();
                if (sharers is { Count: > 0 })
                    findings.Add(new(item.Entry, item.Uuid, PasswordProblem.Reused, sharers, null));
            }

            // A password expiring exactly at now already counts as expired.
            if (item.Expires is { } expires && expires <= now)
                findings.Add(new(item.Entry, item.Uuid, PasswordProblem.Expired, [], expires));

            // Any finding for this item was appended just above, so a last finding carrying its
            // UUID means the item has a problem and is not strong. The bit test already rules out
            // a weak finding here, so only a reused or expired finding can disqualify it.
            if (item.Bits is >= StrongBits && (findings.Count is 0 || findings[^1].EntryUuid != item.Uuid))
                strong.Add(item.Uuid);
        }

        // Findings keep the order in which the records were read, entry by entry.
        return new(findings, strong);
    }
}
