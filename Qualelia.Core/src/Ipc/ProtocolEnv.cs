/*
 * Wraps the env exchange. The request frame goes out under kind "env-profile" and the reply under
 * kind "env", so code that pairs the two cannot match on equal kind words. The reply takes its
 * project, profile, outcome, problems and variables from the resolved set, with ProblemRow and
 * VariableRow doing the mapping. Problems are always listed, while values are released only for a
 * granted set.
 */
using Qualelia.Core.Audit;

namespace Qualelia.Core.Ipc;

/// <summary>The body of an env request.</summary>
internal sealed class EnvRequestFrame
{
    private readonly EnvRequest request;

    public EnvRequestFrame(EnvRequest request)
    {
        this.request = request;
        V = ApproverProtocol.Version;
        Kind = "env-profile";
    }

    public int V { get; }
    public string Kind { get; }
    public string Vault => request.Vault;
    public string Session => request.Session;
    public string Project => request.Project;
    public IReadOnlyList<string> Command => request.Command;
    public string Directory => request.Directory;
    public string Profile => request.Profile;
    public IReadOnlyList<string> Keys => request.Keys;
    public IReadOnlyList<string> FileLines => request.FileLines;
    public string? Launch => request.Launch;
}

/// <summary>The body of an env reply; a set that was not granted carries no variables.</summary>
internal sealed class EnvReplyFrame
{
    private readonly EnvReply reply;

    public EnvReplyFrame(EnvReply reply)
    {
        this.reply = reply;
        V = ApproverProtocol.Version;
        Kind = "env";
    }

    public int V { get; }
    public string Kind { get; }
    public string Project => reply.Set.Project;
    public string? Profile => reply.Set.Profile;
    /// <summary>
    /// The outcome's numeric value; the same EnvOutcome also decides whether Variables is null.
    /// </summary>
    public int Outcome => (int)reply.Set.Outcome;
    public string Reason => reply.Reason;
    public int? Method => reply.Refusal == null ? null : (int)reply.Refusal;
    public IEnumerable<ProblemRow> Problems => ProblemRow.Of(reply.Set);
    /// <summary>
    /// Null, not empty, when the outcome is not Granted; a granted set with no variables yields an
    /// empty sequence instead.
    /// </summary>
    public IEnumerable<VariableRow>? Variables => VariableRow.Of(reply.Set);
}

/// <summary>One missing value and the reason for it.</summary>
internal sealed class ProblemRow
{
    private readonly EnvProblem problem;

    public ProblemRow(EnvProblem problem)
    {
        this.problem = problem;
    }

    public string Key => problem.Key;
    public string Reason => problem.Reason;

    public static IEnumerable<ProblemRow> Of(EnvResolved set)
        => set.Problems.Select(problem => new ProblemRow(problem));
}

/// <summary>One variable with its value; the value is a secret.</summary>
internal sealed class VariableRow
{
    private readonly EnvVariable variable;

    public VariableRow(EnvVariable variable)
    {
        this.variable = variable;
    }

    public string Key => variable.Key;
    public string Value => variable.Value;

    public static IEnumerable<VariableRow>? Of(EnvResolved set)
        => set.Outcome == EnvOutcome.Resolved ? set.Variables.Select(variable => new VariableRow(variable)) : null;

    /// <summary>The fills of a granted set, or null when there are none.</summary>
    public static IEnumerable<VariableRow>? FillsOf(EnvResolved set)
        => set.Outcome == EnvOutcome.Resolved && set.Fills.Count > 0 ? set.Fills.Select(fill => new VariableRow(fill)) : null;
}
