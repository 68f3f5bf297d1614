/*
 * The program's start: falls back to invariant globalization where ICU is missing on Linux, then
 * builds and runs the Avalonia application with the classic desktop lifetime.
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
        return BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    /// <summary>The app builder, also used by the headless tests.</summary>
    internal static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UsePlatformDetect().LogToTrace();
}
