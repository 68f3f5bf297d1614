/*
 * Wraps the set exchange as version-2 frames of kind "set": the request names each entry and field
 * to change, and the reply reports the decision and the fields written with their values. Item and
 * field lists are mapped to row types lazily. Each enumeration builds fresh rows that read through
 * to the wrapped SetItem or SetField.
 */
using Qualelia.Core.Audit;

namespace Qualelia.Core.Ipc;

/// <summary>The body of a set request; it changes values rather than reading them.</summary>
internal sealed class SetRequestFrame
{
    private readonly SetRequest request;

    public SetRequestFrame(SetRequest request)
    {
        this.request = request;
        V = ApproverProtocol.Version;
        Kind = "set";
    }

    public int V { get; }
    public string Kind { get; }
    public string Vault => request.Vault;
    public string Session => request.Session;
    /// <summary>
    /// Each item row exposes only Entry and Field, so nothing else from a SetItem reaches the wire
    /// through this frame.
    /// </summary>
    public IEnumerable<SetItemRow> Items => request.Items.Select(item => new SetItemRow(item));
    public string Reason => request.Reason;
    public IReadOnlyList<string> Exposure => request.Exposure;
    public string? Client => request.ClientName;
    public string? ClientVersion => request.ClientVersion;
    public string? ClientLabel => request.ClientLabel;
}

/// <summary>One named change inside a set request.</summary>
internal sealed class SetItemRow
{
    private readonly SetItem item;

    public SetItemRow(SetItem item)
    {
        this.item = item;
    }

    public string Entry => item.Entry;
    public string Field => item.Field;
}

/// <summary>The body of a set reply.</summary>
internal sealed class SetReplyFrame
{
    private readonly SetReply reply;

    public SetReplyFrame(SetReply reply)
    {
        this.reply = reply;
        V = ApproverProtocol.Version;
        Kind = "set";
    }

    public int V { get; }
    public string Kind { get; }
    /// <summary>
    /// Only AuditDecision.Granted maps to "granted"; any other value maps to "denied".
    /// </summary>
    public string Decision => reply.Decision == AuditDecision.Granted ? "granted" : "denied";
    /// <summary>
    /// Always sent as the number of reply.Method, even when the decision is denied.
    /// </summary>
    public int Method => (int)reply.Method;
    public string? Reason => reply.Reason;
    public string? Session => reply.Session;
    public bool Recorded => reply.Recorded;
    public IEnumerable<SetFieldRow> Fields => reply.Fields.Select(released => new SetFieldRow(released));
}

/// <summary>One written field on the wire; Value carries what was written, so treat the frame as a secret.</summary>
internal sealed class SetFieldRow
{
    private readonly SetField released;

    public SetFieldRow(SetField released)
    {
        this.released = released;
    }

    public string Entry => released.Entry;
    public string Field => released.Field;
    public string Value => released.Value;
    public int CodeSeconds => released.CodeSeconds;
}
