/*
 * Holds what a shell's autoload hook sends: project, stage, directory, shell kind and process id,
 * plus optional init-only extras. Being a record, two requests are equal only when every property
 * matches.
 */
using System.Collections.Generic;

namespace Qualelia.Core.Ipc;

/// <summary>
/// What a shell's autoload hook said when it asked the helper to load its project.
///
/// A record, because every property is a value and two of the same snapshot mean the same decision.
/// </summary>
public sealed record ShellLoadRequest(string Project, string Stage, string Directory, ShellKind Shell, int ShellPid)
{
    public string Stage { get; init; } = Stage;

    /// <summary>
    /// Stays empty unless set by an object initializer or a with-expression.
    /// </summary>
    public string Vault { get; init; } = string.Empty;

    /// <summary>
    /// The window that asked. Identity of a request rather than part of the decision.
    /// </summary>
    public string Session { get; init; } = string.Empty;

    /// <summary>
    /// The shell's start, or null when it is not known.
    /// </summary>
    public long? ShellStart { get; init; }

    public IReadOnlyList<string> FileLines { get; init; }
}
