/*
 * Writes the audit records a session's answers earn. A record goes to the log the factory hands
 * out at that moment; an answer that carries something out goes only once its record is written,
 * so nothing is released that the log does not hold.
 */
using Qualelia.Core.Audit;

namespace Qualelia.Core.Ownership;

/// <summary>Records a session's answers in its audit log.</summary>
public sealed class RequestRecorder
{
    private readonly Func<AuditLog?> _audit;

    public RequestRecorder(Func<AuditLog?> audit)
    {
        ArgumentNullException.ThrowIfNull(audit);
        _audit = audit;
    }

    /// <summary>Whether the log can take a line now; asked before a prompt goes up, so no grant is made that could not be recorded.</summary>
    public bool Opens => _audit() is { } log && log.CanOpen();

    /// <summary>Writes <paramref name="record"/>; false when the log could not take it.</summary>
    public bool Recorded(AuditRecord record)
    {
        ArgumentNullException.ThrowIfNull(record);
        return _audit() is { } log && log.TryAppend(record, out _);
    }

    /// <summary>Writes <paramref name="records"/> and hands back <paramref name="answer"/>; throws when a record could not be written, so the answer never leaves unrecorded.</summary>
    public T Recorded<T>(T answer, params IReadOnlyList<AuditRecord> records)
    {
        foreach (var record in records)
        {
            if (!Recorded(record))
            {
                throw new IOException("the audit log could not be written, so nothing was released");
            }
        }

        return answer;
    }
}
