/*
 * Starts an external tool with each argument in its own slot, optionally under a replacement
 * environment, writes optional text to its standard input, and waits up to a timeout while both
 * output streams are read in the background. A tool that cannot be started never throws out of
 * Run: it comes back as ToolFound false with exit code -1. A run that outlives the wait has its
 * process tree killed and comes back as ToolFound true, exit code -1 and "timed out" as the error
 * text.
 */
using System.Diagnostics;
using System.Text;

namespace Qualelia.Core.Processes;

/// <summary>Runs tools as child processes with every argument a real argv slot.</summary>
/// <remarks>
/// <para>
/// Every argument goes into its own <c>ProcessStartInfo.ArgumentList</c> slot, so no
/// shell is involved and no argument is ever re-tokenised or re-quoted. Neither
/// <c>UseShellExecute</c> nor the single <c>Arguments</c> string is used. Keep it
/// that way: <c>Arguments</c> would undo this.
/// </para>
/// <para>
/// Standard output is decoded as UTF-8. Both output pipes are drained concurrently
/// with the single wait-with-timeout, so a chatty tool cannot fill a pipe and wedge
/// the timed wait.
/// </para>
/// </remarks>
public sealed class SystemProcessRunner : IProcessRunner
{
    private readonly IReadOnlyDictionary<string, string>? _environment;

    /// <summary>Initializes a runner.</summary>
    /// <param name="environment">
    /// Variables replacing the inherited environment for every run, or null to
    /// inherit. An empty dictionary starts from nothing, which strips even
    /// <c>PATH</c>.
    /// </param>
    public SystemProcessRunner(IReadOnlyDictionary<string, string>? environment = null) =>
        _environment = environment;

    /// <inheritdoc />
    public ProcessResult Run(
        string fileName,
        IReadOnlyList<string> arguments,
        string? stdin,
        Encoding stdinEncoding,
        TimeSpan timeout)
    {
        ArgumentNullException.ThrowIfNull(arguments);
        ArgumentNullException.ThrowIfNull(stdinEncoding);

        var start = new ProcessStartInfo
        {
            FileName = fileName,
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardInputEncoding = stdinEncoding,
            // The reader decodes incrementally, so a multibyte character split
            // across reads survives.
            StandardOutputEncoding = new UTF8Encoding(false),
        };
        foreach (string argument in arguments)
        {
            start.ArgumentList.Add(argument);
        }

        // Clearing first makes the dictionary the entire environment, not an overlay on the
        // inherited one.
        if (_environment is not null)
        {
            start.Environment.Clear();
            foreach ((string key, string value) in _environment)
            {
                start.Environment[key] = value;
            }
        }

        Process? process;
        try
        {
            process = Process.Start(start);
        }
        catch (System.ComponentModel.Win32Exception)
        {
            // Not installed, or not executable.
            return new ProcessResult(false, -1, string.Empty, string.Empty);
        }

        // Process.Start can return null without throwing; that case is reported the same way as a
        // missing tool.
        if (process is null)
        {
            return new ProcessResult(false, -1, string.Empty, string.Empty);
        }

        using (process)
        {
            // Both reads begin before any input is written, so a tool that writes output while
            // still consuming its input cannot block on a full pipe.
            Task<string> stdout = process.StandardOutput.ReadToEndAsync();
            Task<string> stderr = process.StandardError.ReadToEndAsync();

            if (stdin is not null)
            {
                process.StandardInput.Write(stdin);
            }

            // Closing standard input even when nothing was written gives the tool end-of-file, so
            // one that reads its input to the end can finish instead of waiting.
            process.StandardInput.Close();

            if (!process.WaitForExit((int)timeout.TotalMilliseconds))
            {
                // The whole tree is killed so children the tool started do not outlive the run,
                // and the result carries no captured output.
                TryKill(process);
                return new ProcessResult(true, -1, string.Empty, "timed out");
            }

            // The same timeout bounds the exit wait and then each stream in turn, so with 5
            // seconds a call can take up to about 15 seconds in all.
            string output = WaitFor(stdout, timeout);
            string error = WaitFor(stderr, timeout);
            return new ProcessResult(true, process.ExitCode, output, error);
        }
    }

    /// <summary>Collects a drained pipe within the budget, or gives up on it.</summary>
    /// <remarks>
    /// The exit was already established, so this wait is normally short. Giving up
    /// forfeits that one stream (a descendant may still hold the write end) instead
    /// of hanging the caller.
    /// </remarks>
    private static string WaitFor(Task<string> task, TimeSpan timeout) =>
        task.Wait(timeout) ? task.Result : string.Empty;

    private static void TryKill(Process process)
    {
        try
        {
            process.Kill(entireProcessTree: true);
        }
        catch (InvalidOperationException)
        {
            // Exited between the timed-out wait and this kill.
        }
    }
}
