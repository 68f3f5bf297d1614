/*
 * Wraps the token-env request and the run reply as version-2 frames. The run reply takes its
 * project, profile, outcome, problems and values from the resolved set through the env file's
 * ProblemRow and VariableRow. It adds the method, the entries involved, the session and the
 * Recorded flag.
 */
namespace Qualelia.Core.Ipc;

/// <summary>The body of a token-env request; it carries the raw token, so treat the frame as a secret.</summary>
internal sealed class TokenEnvRequestFrame
{
    private readonly TokenEnvRequest request;

    public TokenEnvRequestFrame(TokenEnvRequest request)
    {
        this.request = request;
        V = ApproverProtocol.Version;
        Kind = "token-env";
    }

    public int V { get; }
    public string Kind { get; }
    public string Vault => request.Vault;
    public string Session => request.Session;
    public string Token => request.Token;
    public string Project => request.Project;
    public string Profile => request.Profile;
    public IReadOnlyList<string> Command => request.Command;
    public string Directory => request.Directory;
}

/// <summary>One resolved reference inside a run reply.</summary>
internal sealed class ReferenceRow
{
    private readonly RunReference reference;

    public ReferenceRow(RunReference reference)
    {
        this.reference = reference;
    }

    public string Name => reference.Name;
    /// <summary>
    /// Ref sends reference.Reference under a shorter name.
    /// </summary>
    public string Ref => reference.Reference;
}

/// <summary>The body of a run reply; a set that was not granted carries no variables.</summary>
internal sealed class RunReplyFrame
{
    private readonly RunReply reply;

    public RunReplyFrame(RunReply reply)
    {
        this.reply = reply;
        V = ApproverProtocol.Version;
        Kind = "run";
    }

    public int V { get; }
    public string Kind { get; }
    public string Project => reply.Set.Project;
    public string? Profile => reply.Set.Profile;
    public int Outcome => (int)reply.Set.Outcome;
    public string Reason => reply.Reason;
    /// <summary>
    /// Always sent as a number, unlike the env reply's nullable Method.
    /// </summary>
    public int Method => (int)reply.Method;
    public IReadOnlyList<string> Entries => reply.Entries;
    public string? Session => reply.Session;
    public bool Recorded => reply.Recorded;
    public IEnumerable<ProblemRow> Problems => ProblemRow.Of(reply.Set);
    /// <summary>
    /// Variables is null unless the set is granted, and Fills is also null when a granted set has
    /// no fills. For example, a granted set with 0 fills gives a Variables sequence but a null
    /// Fills.
    /// </summary>
    public IEnumerable<VariableRow>? Variables => VariableRow.Of(reply.Set);
    public IEnumerable<VariableRow>? Fills => VariableRow.FillsOf(reply.Set);
}
