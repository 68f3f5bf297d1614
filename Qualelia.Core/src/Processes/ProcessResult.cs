namespace Qualelia.Core.Processes;

/// <summary>The outcome of a bounded tool run.</summary>
/// <remarks>
/// ToolFound distinguishes a missing executable from one that was present and
/// failed, so an exit code of -1 alone does not have to stand in for it. The
/// streams are already captured; the runner keeps no handle on the process.
/// </remarks>
/// <param name="ToolFound">Whether the executable was found and started.</param>
/// <param name="ExitCode">The process exit code, or -1 when it never ran.</param>
/// <param name="StandardOutput">Standard output, already read.</param>
/// <param name="StandardError">Standard error, already read.</param>
public readonly record struct ProcessResult(
    bool ToolFound, int ExitCode, string StandardOutput, string StandardError)
{
    /// <summary>Whether the tool ran and exited zero.</summary>
    public bool Succeeded => ToolFound && ExitCode == 0;
}
