/*
 * What compaction writes in place of the lines it folds or removes: a day's summary of lookups with
 * its counts per tool and decision, and the range of days removed. Each carries the digest of the
 * hashes of the lines it stands for.
 */
namespace Qualelia.Core.Audit;

/// <summary>How many lines of one tool and decision a summary folded.</summary>
public sealed record AuditFoldCount(string Tool, AuditDecision Decision, int Count);

/// <summary>One client's lookups of one day, folded into one line.</summary>
public sealed record AuditSummary(string Day, string From, string To, IReadOnlyList<AuditFoldCount> Counts, string Digest);

/// <summary>The days removed past retention: from, to, how many requests they held, and the digest of their lines.</summary>
public sealed record AuditRemoval(string From, string To, int Count, string Digest);
