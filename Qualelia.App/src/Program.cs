/*
 * The program's start: falls back to invariant globalization where ICU is missing on Linux, relaunches
 * itself on Windows with the runtime's diagnostics off (DiagnosticsRelaunch), then
 * builds and runs the Avalonia application with the classic desktop lifetime (on macOS once the
 * display is awake, DisplayWait).
 */
using Avalonia;
using Qualelia.App.Globalization;

namespace Qualelia.App;

internal static class Program
{
    [STAThread]
    internal static int Main(string[] args)
    {
        if (OperatingSystem.IsLinux())
            IcuFallback.Apply();
        // On Windows the first process runs the real one with the runtime's diagnostics off.
        if (OperatingSystem.IsWindows() && DiagnosticsRelaunch.IsNeeded(Environment.GetEnvironmentVariable(DiagnosticsRelaunch.Variable), Environment.ProcessPath ?? string.Empty))
            return DiagnosticsRelaunch.Run(Environment.ProcessPath!, args) ?? 1;
        Func<AppClaim, int> start = claim => BuildAvaloniaApp().StartWithClassicDesktopLifetime(claim.Args);
        // On a Mac the loop waits for a sleeping display rather than failing beneath it.
        if (OperatingSystem.IsMacOS())
            start = new DisplayWait(new MacSession(), Console.Error, TimeSpan.FromSeconds(2)).Before(start);
        return start(new AppClaim(args));
    }

    /// <summary>The app builder, also used by the headless tests.</summary>
    internal static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UsePlatformDetect().LogToTrace();
}
