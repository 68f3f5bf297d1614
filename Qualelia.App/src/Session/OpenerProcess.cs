/*
 * Opens a web address by starting the platform's opener command with the address as its only
 * argument, then waiting a limited time for it to exit. An exit code of 0 counts as success, and a
 * failure to start counts as failure. Running past the time limit counts as success.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Qualelia.App.Session;

internal sealed class OpenerProcess : IWebLauncher
{
    private readonly string opener;
    private readonly TimeSpan patience;

    public OpenerProcess(string opener, TimeSpan patience)
    {
        this.opener = opener;
        this.patience = patience;
    }

    public static OpenerProcess? ForCurrentPlatform()
    {
        // Only Linux and macOS get an opener, both with a ten-second wait. Other platforms get
        // null.
        if (OperatingSystem.IsLinux()) return new OpenerProcess("xdg-open", TimeSpan.FromSeconds(10));
        if (OperatingSystem.IsMacOS()) return new OpenerProcess("open", TimeSpan.FromSeconds(10));
        return null;
    }

    public async Task<bool> OpenAsync(Uri address)
    {
        // Because the shell is bypassed and ArgumentList is used, the address reaches the program
        // as one argument without shell parsing.
        ProcessStartInfo start = new(opener)
        {
            UseShellExecute = false
        };
        start.ArgumentList.Add(address.AbsoluteUri);

        try
        {
            using Process? process = Process.Start(start);
            if (process is null) return false;
            using CancellationTokenSource waiting = new(patience);
            await process.WaitForExitAsync(waiting.Token).ConfigureAwait(false);
            return process.ExitCode == 0;
        }
        catch (Win32Exception)
        {
            // The opener program could not be found or started.
            return false;
        }
        catch (OperationCanceledException)
        {
            // The helper outlived its patience. It may still be running, but
            // the launch is treated as done rather than waiting on it further.
            return true;
        }
    }
}
