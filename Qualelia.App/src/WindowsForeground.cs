/*
 * Lets another process take the foreground from this one on Windows (user32's
 * AllowSetForegroundWindow), so the relaunched child's window comes up in front.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Qualelia.App;

/// <summary>Hands the right to take the foreground on to another process.</summary>
[SupportedOSPlatform("windows")]
internal static class WindowsForeground
{
    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool AllowSetForegroundWindow(int processId);

    internal static void LetProcessTakeIt(int processId) => AllowSetForegroundWindow(processId);
}
