/*
 * Carries the lock state as a version-2 frame of kind "lock": Locked comes from the reply, with a
 * reason that may be null.
 */
namespace Qualelia.Core.Ipc;

/// <summary>The reply a lock request gets; it reports a state read rather than a decision.</summary>
internal sealed class LockReplyFrame
{
    private readonly LockReply reply;

    public LockReplyFrame(LockReply reply)
    {
        this.reply = reply;
        V = ApproverProtocol.Version;
        Kind = "lock";
    }

    public int V { get; }
    public string Kind { get; }
    public bool Locked => reply.Locked;
    public string? Reason => reply.Reason;
}
