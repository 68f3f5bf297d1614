/*
 * Wraps the attach and credential exchanges as version-2 frames: the request frames relay what a
 * client sends and the reply frames relay what the daemon answers. The attach reply supplies the
 * Session string that a credential request then carries. Properties read through to the wrapped
 * records on each access. Enum values go out as numbers, while the credential decision goes out as
 * a word.
 */
using Qualelia.Core.Audit;

namespace Qualelia.Core.Ipc;

/// <summary>The body of an attach request.</summary>
internal sealed class AttachRequestFrame
{
    private readonly AttachRequest request;

    public AttachRequestFrame(AttachRequest request)
    {
        this.request = request;
        V = ApproverProtocol.Version;
        Kind = "attach";
    }

    public int V { get; }
    public string Kind { get; }
    public string Vault => request.Vault;
    /// <summary>
    /// Client is optional: when it is null, the name, version, label and folder all come out null
    /// together and nothing throws.
    /// </summary>
    public string? ClientName => request.Client?.Name;
    public string? ClientVersion => request.Client?.Version;
    public string? ClientLabel => request.Client?.Label;

    /// <summary>The client's folder; absent when no client was declared.</summary>
    public string? ClientFolder => request.Client?.Folder;

    public IReadOnlyList<string> Exposure => request.Exposure;
    public string? Browser => request.Browser;
}

/// <summary>The body of an attach reply.</summary>
internal sealed class AttachReplyFrame
{
    private readonly AttachReply reply;

    public AttachReplyFrame(AttachReply reply)
    {
        this.reply = reply;
        V = ApproverProtocol.Version;
        Kind = "attach";
    }

    public int V { get; }
    public string Kind { get; }
    public string? Session => reply.Session;
    /// <summary>
    /// Null when there was no refusal; otherwise the refusal's numeric value.
    /// </summary>
    public int? Method => reply.Refusal == null ? null : (int)reply.Refusal;
    public string? Reason => reply.Reason;
    public string? OwnerVersion => reply.OwnerVersion;
    public string? DatabaseHash => reply.DatabaseHash;
}

/// <summary>The body of a credential request.</summary>
internal sealed class CredentialRequestFrame
{
    private readonly CredentialRequest request;

    public CredentialRequestFrame(CredentialRequest request)
    {
        this.request = request;
        V = ApproverProtocol.Version;
        Kind = "credential";
    }

    public int V { get; }
    public string Kind { get; }
    public string Vault => request.Vault;
    public string Session => request.Session;
    public string Entry => request.Entry;
    public string Field => request.Field;
    public string? Attachment => request.Attachment;

    /// <summary>The request's reason, relayed verbatim.</summary>
    public string Reason => request.Reason;

    public IReadOnlyList<string> Exposure => request.Exposure;

    /// <summary>
    /// Unlike the attach frame, this frame takes the client identity from flat fields on the
    /// request and sends the name under Client.
    /// </summary>
    public string? Client => request.ClientName;
    public string? ClientVersion => request.ClientVersion;
    public string? ClientLabel => request.ClientLabel;
}

/// <summary>The body of a credential reply.</summary>
internal sealed class CredentialReplyFrame
{
    private readonly CredentialReply reply;

    public CredentialReplyFrame(CredentialReply reply)
    {
        this.reply = reply;
        V = ApproverProtocol.Version;
        Kind = "credential";
    }

    public int V { get; }
    public string Kind { get; }
    /// <summary>
    /// Only AuditDecision.Granted yields "granted"; every other decision value becomes "denied".
    /// </summary>
    public string Decision => reply.Decision == AuditDecision.Granted ? "granted" : "denied";
    /// <summary>
    /// Unlike the attach reply's Method, this one is never null: it is always the number of
    /// reply.Method.
    /// </summary>
    public int Method => (int)reply.Method;
    public string? Reason => reply.Reason;
    public int CodeSeconds => reply.CodeSeconds;
    public string Entry => reply.Entry;
    public string? Session => reply.Session;
    public bool Recorded => reply.Recorded;

    /// <summary>The field's value; carries a secret, so a caller must treat the frame as one.</summary>
    public string? Value => reply.Value;
}
