/*
 * Reports a compaction's outcome with the counts of folded and removed records, a reason, and the
 * bytes read while the log was locked.
 */
namespace Qualelia.Core.Audit;

/// <summary>
/// What a compaction did, exactly, and what it was refused - because both are said, because a pass that
/// ran must not read exactly as one that was skipped, and a skip that is silent would match the
/// attacker who forced one.
/// </summary>
public sealed record AuditCompactionResult(AuditCompactionOutcome Outcome, int Folded, int Removed, string Reason)
{
    /// <summary>The exact byte length read under the log's own exclusive interprocess hold while producing <see cref="Outcome"/>; zero unless compaction actually folded and therefore locked.</summary>
    internal int LockedBytesRead { get; init; }

    /// <summary>
    /// A refusal always reports zero folded and zero removed records, and leaves LockedBytesRead at
    /// zero.
    /// </summary>
    internal static AuditCompactionResult Refused(string reason) => new(AuditCompactionOutcome.Refused, 0, 0, reason);
}
