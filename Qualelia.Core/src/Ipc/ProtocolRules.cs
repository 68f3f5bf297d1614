/*
 * Wraps the rules-change exchange as version-2 frames that share the kind word "rules-change". The
 * request turns its change into a wire word through ApproverProtocol.ChangeWord. The reply reports
 * Changed and Recorded as separate flags with an optional reason, and nothing here ties the two
 * flags together.
 */
namespace Qualelia.Core.Ipc;

/// <summary>The body of a rules-change request; it carries the vault and session, the session's agent, and the change with its target.</summary>
internal sealed class RulesChangeRequestFrame
{
    private readonly RulesChangeRequest request;

    public RulesChangeRequestFrame(RulesChangeRequest request)
    {
        this.request = request;
        V = ApproverProtocol.Version;
        Kind = "rules-change";
    }

    public int V { get; }
    public string Kind { get; }
    public string Vault => request.Vault;
    public string Session => request.Session;
    public string Agent => request.Agent;

    /// <summary>The change's wire word.</summary>
    public string Change => ApproverProtocol.ChangeWord(request.Change);

    /// <summary>What the change applies to.</summary>
    public string Target => request.Target;
}

/// <summary>The body of a rules-change reply.</summary>
internal sealed class RulesChangeReplyFrame
{
    private readonly RulesChangeReply reply;

    public RulesChangeReplyFrame(RulesChangeReply reply)
    {
        this.reply = reply;
        V = ApproverProtocol.Version;
        Kind = "rules-change";
    }

    public int V { get; }
    public string Kind { get; }
    public bool Changed => reply.Changed;
    public string? Reason => reply.Reason;
    public bool Recorded => reply.Recorded;
}
