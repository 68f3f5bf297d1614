/*
 * Reads the audit log and verifies its chain in one call, folding both results into one record
 * that the Activity window renders. A missing, unreadable or keyless log returns early with no
 * entries. Only a readable or tampered log fills the init properties.
 */
using Qualelia.Core.Audit;

namespace Qualelia.App.ViewModels;

/// <summary>What the Activity window shows: the log read once, the classification of that read, and its chain verification.</summary>
/// <remarks>
/// The read and the verification run together and the window renders all of it. Computing it off the UI thread
/// is the caller's job.
/// </remarks>
/// <param name="Kind">How the read came out; only a readable or tampered read carries entries.</param>
/// <param name="Error">What could not be read, for the notice.</param>
internal sealed record AuditHistory(AuditReadKind Kind, string Error)
{
    internal IReadOnlyList<AuditEntry> Entries { get; init; } = [];

    internal int Total { get; init; }
    internal int Unreadable { get; init; }
    internal IReadOnlySet<int> Unverified { get; init; } = new HashSet<int>();
    internal IReadOnlySet<int> Edited { get; init; } = new HashSet<int>();
    /// <summary>The chain's verification; none where the read returned early.</summary>
    internal AuditChainReport? Report { get; init; }

    /// <summary>
    /// Reads the log and verifies its chain, against <paramref name="checkpoints"/> when given.
    /// </summary>
    internal static AuditHistory Read(string path, AuditCheckpointKey checkpoints = null)
    {
        if (!Path.Exists(path))
        {
            return new(AuditReadKind.Missing, string.Empty);
        }

        // A failed read keeps the reader's cause as the text of the notice.
        if (!AuditReader.TryRead(path, out var entries, out var unreadable, out var cause))
        {
            return new(AuditReadKind.Unreadable, cause);
        }

        var report = AuditChainVerifier.Verify(path, logName: null, checkpoints: checkpoints);
        if (report.Verdict == AuditChainVerdict.Empty)
        {
            // No chain key yet means there is nothing to verify it against, so the entries are not shown unverified.
            return new(AuditReadKind.Unchecked, report.Error);
        }

        // A Broken verdict marks the whole read as broken but still carries every entry, so
        // the window can show which lines broke. Edited keeps only the lines of findings that are
        // breaks. Total counts the entries read, not the unreadable ones.
        return new(report.Verdict == AuditChainVerdict.Broken ? AuditReadKind.Broken : AuditReadKind.Intact, string.Empty)
        {
            Entries = entries,
            Total = entries.Count,
            Unreadable = unreadable,
            Unverified = report.Unverified,
            Edited = report.Findings.Where(static finding => finding.IsBreak).Select(static finding => finding.Line).ToHashSet(),
            Report = report
        };
    }
}
