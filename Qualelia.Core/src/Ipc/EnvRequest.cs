/*
 * The env requests: a program asks for a project's profile (env-profile), or presents a scoped
 * token for one (token-env). Both name the command and the directory it runs in, for the prompt
 * and the audit log.
 */
namespace Qualelia.Core.Ipc;

/// <summary>A program's ask for a project profile's variables; <see cref="Launch"/> carries a launch pass instead of a session.</summary>
public sealed record EnvRequest
{
    public string Vault { get; init; } = string.Empty;
    public string Session { get; init; } = string.Empty;
    public string Project { get; init; } = string.Empty;
    public string Profile { get; init; } = string.Empty;
    public IReadOnlyList<string> Command { get; init; } = [];
    public string Directory { get; init; } = string.Empty;

    /// <summary>The keys asked for; empty means the whole profile.</summary>
    public IReadOnlyList<string> Keys { get; init; } = [];

    /// <summary>The lines of the project's env file, as the caller read them.</summary>
    public IReadOnlyList<string> FileLines { get; init; } = [];

    public string? Launch { get; init; }
}

/// <summary>A program's ask for a profile under a scoped token, which answers without a prompt.</summary>
public sealed record TokenEnvRequest
{
    public string Vault { get; init; } = string.Empty;
    public string Session { get; init; } = string.Empty;
    public string Token { get; init; } = string.Empty;
    public string Project { get; init; } = string.Empty;
    public string Profile { get; init; } = string.Empty;
    public IReadOnlyList<string> Command { get; init; } = [];
    public string Directory { get; init; } = string.Empty;

    public override string ToString() => $"TokenEnvRequest {{ Project = {Project}, Profile = {Profile} }}";
}
