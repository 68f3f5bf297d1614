/*
 * Decides whether this Windows process must relaunch itself with DOTNET_EnableDiagnostics set to
 * 0, then runs that child, waits for it and returns its exit code. IsNeeded is true only when the
 * variable is unset and the executable is qualelia-app.exe. The child sees 0 and so never
 * relaunches again.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Versioning;

namespace Qualelia.App;

/// <summary>
/// The diagnostics handshake shared by the relaunched child and the environment check
/// that sees the launcher's wrapper.
/// </summary>
internal static class DiagnosticsRelaunch
{
    /// <summary>The runtime switch the wrapper clears before asking for the real child.</summary>
    internal const string Variable = "DOTNET_EnableDiagnostics";
    private const string _app = "qualelia-app.exe";

    /// <summary>
    /// Tell apart the first process, which must clear the value and ask for a child, from
    /// the child, which runs with it cleared: an explicit value is what its own session
    /// wants, and an unset value is the wrapper's signal only on <c>qualelia-app.exe</c>.
    /// </summary>
    /// <param name="setting">The runtime setting as this process sees it; null when nothing set it.</param>
    /// <param name="processPath">This process's executable.</param>
    internal static bool IsNeeded(string? setting, string processPath) =>
        setting is null && string.Equals(Path.GetFileName(processPath), _app, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Run the real child and return its exit code, or <see langword="null"/> when it
    /// could not be started. Standard input is closed immediately, so the child never
    /// waits on it.
    /// </summary>
    /// <param name="program">The launcher to run.</param>
    /// <param name="args">The arguments to pass it.</param>
    [SupportedOSPlatform("windows")]
    internal static int? Run(string program, string[] args)
    {
        ProcessStartInfo info = new(program)
        {
            UseShellExecute = false,
            RedirectStandardInput = true
        };
        foreach (string arg in args)
        {
            info.ArgumentList.Add(arg);
        }
        // Set only in the child's environment block; this process's own value stays unset.
        info.Environment[Variable] = "0";
        try
        {
            using Process? child = Process.Start(info);
            // Process.Start can return null without throwing, so both that and a Win32Exception
            // map to null.
            if (child is null)
            {
                return null;
            }
            // Let the child take the foreground from this process.
            WindowsForeground.LetProcessTakeIt(child.Id);
            // Redirecting input and closing the pipe at once gives the child an already-ended
            // stdin, so any read returns end of input instead of blocking.
            child.StandardInput.Close();
            // This thread blocks until the child exits, so the first process lives exactly as long
            // as the child does.
            child.WaitForExit();
            return child.ExitCode;
        }
        catch (Win32Exception)
        {
            // The launcher could not be started.
            return null;
        }
    }
}
