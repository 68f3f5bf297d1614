/*
 * Wraps a save proposal and the approver's answer as wire frames tagged "save", with V fixed at 2
 * on both. The request carries the target (item and field, or project, environment and key), the
 * reason, the exposure list and the client's identity, and no secret value. The reply gives the
 * decision, its method as an integer, whether it was recorded, and the Where and Session strings.
 */
using Qualelia.Core.Audit;

namespace Qualelia.Core.Ipc;

/// <summary>The save-request wire object for the approver sink: the proposal's facts, no value.</summary>
internal sealed class SaveRequestFrame
{
    private readonly SaveRequest _request;

    public SaveRequestFrame(SaveRequest request)
    {
        _request = request;
        V = ApproverProtocol.Version;
        Kind = "save";
    }

    public int V { get; }
    public string Kind { get; }
    public string? Vault => _request.Vault;
    public string? Session => _request.Session;
    public string? Item => _request.Item;
    public string? Field => _request.Field;
    public string? Project => _request.Project;
    public string? Environment => _request.Environment;
    public string? Key => _request.Key;
    public string? Reason => _request.Reason;
    /// <summary>
    /// Exposure is declared non-null and passed through as given.
    /// </summary>
    public IReadOnlyList<string> Exposure => _request.Exposure;
    public string? Client => _request.ClientName;
    public string? ClientVersion => _request.ClientVersion;
    public string? ClientLabel => _request.ClientLabel;
}

/// <summary>The sink's reply for the core's write: a decision, its method and reason, never item content.</summary>
internal sealed class SaveReplyFrame
{
    private readonly SaveReply _reply;

    public SaveReplyFrame(SaveReply reply)
    {
        _reply = reply;
        V = ApproverProtocol.Version;
        Kind = "save";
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
    public string? Where => _reply.Where;
    public string? Session => _reply.Session;
}
