/*
 * Holds the small frames of the shell tier: a generic attached reply, a shell request, the
 * liveness reply and a withdraw message. AttachedFrame and ShellRequestFrame take their kind word
 * from the caller, while the other two fix their own. All four go out as version 2.
 */
namespace Qualelia.Core.Ipc;

/// <summary>A reply naming its kind, the vault and the session.</summary>
internal sealed class AttachedFrame
{
    public AttachedFrame(string kind, string vault, string session)
    {
        Kind = kind;
        Vault = vault;
        Session = session;
        V = ApproverProtocol.Version;
    }

    public int V { get; }
    public string Kind { get; }
    public string Vault { get; }
    public string Session { get; }
}

/// <summary>A shell-tier request, sent under the kind its caller names.</summary>
internal sealed class ShellRequestFrame
{
    private readonly string kind;
    private readonly ShellLoadRequest request;

    public ShellRequestFrame(string kind, ShellLoadRequest request)
    {
        this.kind = kind;
        this.request = request;
        V = ApproverProtocol.Version;
    }

    public int V { get; }
    /// <summary>
    /// The kind is taken as given, with no check, so the caller decides which request this frame
    /// stands for.
    /// </summary>
    public string Kind => kind;
    public string Vault => request.Vault;
    public string Session => request.Session;
    public string Project => request.Project;
    public string Stage => request.Stage;
    public string Directory => request.Directory;
    /// <summary>
    /// The shell goes out as the word that ShellKinds.Wire returns, not as a number.
    /// </summary>
    public string Shell => ShellKinds.Wire(request.Shell);
    public int ShellPid => request.ShellPid;
    /// <summary>
    /// Nullable, so the shell's start time may be absent while ShellPid is always sent.
    /// </summary>
    public long? ShellStart => request.ShellStart;
    public IReadOnlyList<string> FileLines => request.FileLines;
}

/// <summary>The reply to a shell liveness question.</summary>
internal sealed class ShellAliveReplyFrame
{
    private readonly ShellAliveReply reply;

    public ShellAliveReplyFrame(ShellAliveReply reply)
    {
        this.reply = reply;
        V = ApproverProtocol.Version;
        Kind = "shell-alive";
    }

    public int V { get; }
    public string Kind { get; }
    public bool Alive => reply.Alive;
    public string? Reason => reply.Reason;
}

/// <summary>A withdraw message; it carries nothing but its version and kind.</summary>
internal sealed class WithdrawFrame
{
    public int V { get; } = ApproverProtocol.Version;

    public string Kind { get; } = "withdraw";
}
