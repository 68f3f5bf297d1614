/*
 * Reports how a child process ended, declares the interface that runs one, and names the platform
 * whose terminal is used.
 */
using Qualelia.Core.Audit;
using Qualelia.Core.Ipc;
using Qualelia.Core.Processes;

namespace Qualelia.Core.Launch;

/// <summary>
/// How a requested child ended, independent of what it printed.
/// </summary>
public enum ChildOutcome
{
    /// <summary>
    /// Exited is zero, the default.
    /// </summary>
    Exited,
    NotFound,
    NotExecutable,
    Failed,

    /// <summary>Detached: the command keeps running on its own.</summary>
    Started,

    Interrupted,
}

/// <summary>
/// Runs a child process and returns after it ends.
/// </summary>
public interface IProcessLauncher
{
    ChildResult Run(ChildStart start);
}

/// <summary>The platform whose terminal is used.</summary>
public enum TerminalPlatform { Windows, Linux, Other, MacOS }
