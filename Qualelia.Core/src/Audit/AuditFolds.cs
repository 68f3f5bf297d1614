/*
 * What a compacted audit line carries in place of the lines it stands for: a summary counts a
 * day's folded lookups per tool and decision, a removal the requests of the days dropped. Both
 * keep the SHA-256 over the hashes of the lines they replace, so the chain can still be checked.
 */
namespace Qualelia.Core.Audit;

/// <summary>How many folded lines had one tool and one decision.</summary>
public sealed record AuditFoldCount(string Tool, AuditDecision Decision, int Count);

/// <summary>A run of one day's identical lookups folded into one line.</summary>
/// <param name="Day">The day, yyyy-MM-dd.</param>
/// <param name="First">The first folded line's timestamp.</param>
/// <param name="Last">The last folded line's timestamp.</param>
/// <param name="Counts">The lines per tool and decision.</param>
/// <param name="Sha256">The hash over the folded lines' hashes.</param>
public sealed record AuditSummary(string Day, string First, string Last, IReadOnlyList<AuditFoldCount> Counts, string Sha256);

/// <summary>The days removed from the log as older than it is kept for.</summary>
/// <param name="From">The first removed day, yyyy-MM-dd.</param>
/// <param name="To">The last removed day, yyyy-MM-dd.</param>
/// <param name="Count">The requests the removed lines stood for.</param>
/// <param name="Sha256">The hash over the removed lines' hashes.</param>
public sealed record AuditRemoval(string From, string To, int Count, string Sha256);
