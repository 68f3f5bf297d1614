/*
 * Picks the quick-unlock provider from the running operating system, checking Windows first and
 * then macOS. Everywhere else it returns null, so callers must treat a null result as quick unlock
 * being unavailable.
 */
using System.Runtime.Versioning;

namespace Qualelia.App.Session;

/// <summary>
///     The quick unlock this machine can offer, or none - macOS answers with Touch ID, Windows with Windows Hello, and other
///     platforms with neither.
/// </summary>
internal static class MachineQuickUnlock
{
    /// <summary>
    ///     What Qualelia calls the macOS quick unlock.
    /// </summary>
    internal const string TouchIdName = "Touch ID";

    /// <summary>
    ///     The machine's quick unlock for <paramref name="home" />'s vaults: Windows Hello on Windows 10 2004 or later, Touch ID on
    ///     macOS, and none elsewhere.
    /// </summary>
    internal static IQuickUnlockKeys? Keys(string home, Action<Exception, string>? unexpected = null)
    {
        // Windows below this build falls through to the macOS check, fails it, and so gets null.
        if (OperatingSystem.IsWindowsVersionAtLeast(10, 0, 19041))
        {
            return new WindowsHello(unexpected);
        }

        return OperatingSystem.IsMacOS() ? new TouchId(home, unexpected) : null;
    }
}
