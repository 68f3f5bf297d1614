/*
 * Carries an item-change proposal to the approver and its answer back, both tagged "item_change"
 * with V fixed at 2. The request names the entry, the change, its Expires string, the reason, the
 * exposure list and the client, with no secret value. The reply gives the decision, its method as
 * an integer, whether it was recorded, and the Item and Session strings.
 */
using Qualelia.Core.Audit;

namespace Qualelia.Core.Ipc;

/// <summary>The item-change wire object for the approver: the proposal's facts, no value.</summary>
internal sealed class ItemChangeRequestFrame
{
    private readonly ItemChangeRequest _request;

    public ItemChangeRequestFrame(ItemChangeRequest request)
    {
        _request = request;
        V = ApproverProtocol.Version;
        Kind = "item_change";
    }

    public int V { get; }
    public string Kind { get; }
    public string? Vault => _request.Vault;
    public string? Session => _request.Session;
    public string? Entry => _request.Entry;
    public string? Change => _request.Change;
    public string? Expires => _request.Expires;
    public string? Reason => _request.Reason;
    public IReadOnlyList<string> Exposure => _request.Exposure;
    public string? Client => _request.ClientName;
    public string? ClientVersion => _request.ClientVersion;
    public string? ClientLabel => _request.ClientLabel;
}

/// <summary>The item-change reply on the wire: a decision, its method and reason, and the item.</summary>
internal sealed class ItemChangeReplyFrame
{
    private readonly ItemChangeReply _reply;

    public ItemChangeReplyFrame(ItemChangeReply reply)
    {
        _reply = reply;
        V = ApproverProtocol.Version;
        Kind = "item_change";
    }

    public int V { get; }
    public string Kind { get; }
    /// <summary>
    /// Any decision other than Granted is sent as "denied".
    /// </summary>
    public string? Decision => _reply.Decision == AuditDecision.Granted
        ? "granted" : "denied";
    public int Method => (int)_reply.Method;
    public string? Reason => _reply.Reason;
    public bool Recorded => _reply.Recorded;
    public string? Item => _reply.Item;
    public string? Session => _reply.Session;
}
