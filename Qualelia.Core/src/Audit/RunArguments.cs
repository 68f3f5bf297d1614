using Qualelia.Core.Ipc;

namespace Qualelia.Core.Audit;

/// <summary>What a run asked for, as its audit line records it: the command, the project and profile, the stated reason and the references named.</summary>
public sealed record RunArguments(IReadOnlyList<string> Command, string? Project, string? Profile, string Reason, IReadOnlyList<RunReference>? References)
{
    /// <summary>The arguments of <paramref name="request"/>.</summary>
    public static RunArguments Of(RunRequest request) =>
        new(request.Command, request.Project, request.Profile.Length > 0 ? request.Profile : null, request.Reason, request.References);
}
