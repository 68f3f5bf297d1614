/*
 * The run exchange: an agent asks to run a command with a project's variables and the values of
 * the references it names filled in; the reply carries the resolved set, the method that decided
 * it and the entries it used.
 */
using Qualelia.Core.Audit;

namespace Qualelia.Core.Ipc;

/// <summary>One reference an agent names for a run: the variable and the entry reference filling it.</summary>
public sealed record RunReference(string Name, string Reference);

/// <summary>An agent's ask to run <see cref="Command"/> with a project's profile and the named references.</summary>
public sealed record RunRequest
{
    public string Vault { get; init; } = string.Empty;
    public string Session { get; init; } = string.Empty;
    public string? Project { get; init; }
    public string Profile { get; init; } = string.Empty;
    public IReadOnlyList<string> Command { get; init; } = [];
    public string Directory { get; init; } = string.Empty;
    public string Reason { get; init; } = string.Empty;
    public IReadOnlyList<RunReference>? References { get; init; }
    public IReadOnlyList<string> Exposure { get; init; } = [];
    public string? ClientName { get; init; }
    public string? ClientVersion { get; init; }
    public string? ClientLabel { get; init; }
}

/// <summary>The answer to a <see cref="RunRequest"/>.</summary>
public sealed record RunReply(EnvResolved Set, AuditMethod Method, string Reason)
{
    public IReadOnlyList<string> Entries { get; init; } = [];
    public string? Session { get; init; }
    public bool Recorded { get; init; }

    public override string ToString() => $"RunReply {{ Outcome = {Set.Outcome}, Method = {Method} }}";
}
