namespace Qualelia.Core.Ipc;

/// <summary>
/// A process's own creation stamp, looked up in the system process tree.
/// </summary>
public static class ShellProcesses
{
    /// <summary>
    /// The time the process with this id started, to the tick, or null when no process has it.
    /// </summary>
    public static long? StartOf(int pid) => SystemProcessTree.Instance.Of(pid)?.Started;
}
