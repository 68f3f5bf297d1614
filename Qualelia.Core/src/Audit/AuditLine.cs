namespace Qualelia.Core.Audit;

/// <summary>
/// One line of a hash-chained audit log: its kind, its own hash, the hash of the line before it, its
/// position in the sequence and its timestamp.
/// </summary>
internal readonly record struct AuditLine(AuditLineKind Kind, string Hash, string Previous,
    long Sequence, string Timestamp);
