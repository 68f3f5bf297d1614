/*
 * Carries the outcome of one merge save along with its report, the carried-over entries and what
 * the files hold. Merged and Refused are both derived from the outcome alone.
 */
using Qualelia.Core;

namespace Qualelia.App.Session;

/// <summary>
///     What one merge reconciled: its outcome, any reason attached to it, the merge's own report where there is one, the entry names carried
///     over, whether the merge was recorded, when it stopped, and what the files are left holding.
/// </summary>
internal sealed record MergeResult(
    VaultMergeSaveOutcome Outcome,
    string? Reason,
    VaultMergeReport? Report,
    IReadOnlyList<EntryName> Carried,
    bool Recorded,
    DateTimeOffset At)
{
    /// <summary>
    ///     What the files are actually left holding.
    /// </summary>
    internal VaultLeftBehind LeftBehind { get; init; }

    /// <summary>
    ///     Whether the save that finished the merge failed to write, so what the screen was showing may be all that holds it.
    /// </summary>
    internal bool Unflushed { get; init; }

    /// <summary>
    /// Unchanged and Nothing count as neither Merged nor Refused, so a result can have both
    /// false.
    /// </summary>
    internal bool Merged => Outcome is VaultMergeSaveOutcome.Saved or VaultMergeSaveOutcome.Updated;

    /// <summary>
    ///     Whether the outcome is none of those where the merge went ahead or had nothing to do.
    /// </summary>
    internal bool Refused => Outcome is not (VaultMergeSaveOutcome.Saved or VaultMergeSaveOutcome.Updated or VaultMergeSaveOutcome.Unchanged
        or VaultMergeSaveOutcome.Nothing);
}
