/*
 * Reports whether the companion add-on is present for one browser by searching every profile under
 * that browser's known profile folders. Of keeps only the folders that exist and expands each into
 * profile subfolders through Profiles and IsProfile. It then tests each profile with Holds. An
 * empty profile list is reported as the browser not being found, which is a different answer from
 * profiles that lack the add-on.
 */
using System.IO;

namespace Qualelia.Core.Browser;

/// <summary>
/// Whether the add-on is installed in a browser, or missing.
/// </summary>
public static class ExtensionPresence {
    /// <summary>
    /// Whether <paramref name="browser" /> holds its add-on, read from the places the host
    /// already knows.
    /// </summary>
    /// <remarks>
    /// One answer covers every profile the browser has.
    /// </remarks>
    public static ExtensionState Of(HostPlaces places, HostBrowser browser) {
        ArgumentNullException.ThrowIfNull(places);
        var profiles = places.ProfileFolders(browser).Where(Directory.Exists)
                                                     .SelectMany(Profiles).ToList();
        if (profiles.Count == 0) return ExtensionState.BrowserNotFound;
        return profiles.Any(profile => Holds(browser, profile))
            ? ExtensionState.Installed : ExtensionState.NotFound;
    }

    /// <summary>
    /// Firefox-style browsers are checked for a packaged .xpi named by the Firefox add-on id under
    /// lowercase extensions. The others are checked for an unpacked folder under Extensions named
    /// by either the Chrome Web Store id or the Edge id, so one test covers both stores.
    /// </summary>
    private static bool Holds(HostBrowser browser, string profile) =>
        HostPlaces.RunsFirefoxAddOn(browser)
            ? File.Exists(Path.Combine(profile, "extensions", $"{BrowserIdentity.FirefoxAddOns.Id}.xpi"))
            : Directory.Exists(Path.Combine(profile, "Extensions", BrowserIdentity.ChromeWebStore.Id))
              || Directory.Exists(Path.Combine(profile, "Extensions", BrowserIdentity.EdgeAddOns.Id));

    private static IEnumerable<string> Profiles(string folder) {
        // The spread forces the lazy listing inside the try, so an enumeration that fails partway
        // is caught here rather than later in SelectMany.
        try { return [.. Directory.EnumerateDirectories(folder).Where(IsProfile)]; }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException) {
            // The folder was removed between check and read. Absence is a real answer too.
            return [];
        }
    }

    // Firefox's `prefs.js` and `extensions` and Chrome's `Default` and `Profile N` all
    // qualify. Keeping only one would drop a real profile.
    private static bool IsProfile(string directory) {
        var name = Path.GetFileName(directory);
        return name == "Default" || name.StartsWith("Profile ", StringComparison.Ordinal)
               || File.Exists(Path.Combine(directory, "prefs.js"))
               || Directory.Exists(Path.Combine(directory, "extensions"));
    }
}
