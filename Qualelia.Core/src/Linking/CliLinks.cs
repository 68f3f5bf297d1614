/*
 * Finds the program a command link should start: the running AppImage where this process runs
 * from one, else the qualelia program beside this build. On macOS a bundle's program is found in
 * its Contents/MacOS folder, and a copy macOS translocated, or one on a disk image, is recognised
 * by its path.
 */
namespace Qualelia.Core.Linking;

/// <summary>What a command link can point at.</summary>
public static class CliLinks
{
    /// <summary>
    /// The AppImage when <paramref name="appDirectory"/> holds <paramref name="baseDirectory"/>,
    /// else qualelia beside this build; null when there is neither, or when that is the link itself.
    /// </summary>
    public static CliTarget? TargetFor(string home, string baseDirectory, string? appImage, string? appDirectory)
    {
        if (!string.IsNullOrEmpty(appImage) && !string.IsNullOrEmpty(appDirectory)
            && Path.GetFullPath(baseDirectory).StartsWith(
                Path.TrimEndingDirectorySeparator(Path.GetFullPath(appDirectory)) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            return new(appImage, ThroughAppImage: true);

        var beside = Path.Combine(baseDirectory, "qualelia");
        return File.Exists(beside) && !string.Equals(Path.GetFullPath(beside), LinuxCliLink.LinkPathFor(home), StringComparison.Ordinal)
            ? new(beside, ThroughAppImage: false)
            : null;
    }

    /// <summary>qualelia inside an app bundle's <c>Contents/MacOS</c> folder, or null.</summary>
    public static string? BundledProgram(string folder)
    {
        var program = Path.Combine(folder, "qualelia");
        return Path.TrimEndingDirectorySeparator(folder).EndsWith(".app/Contents/MacOS", StringComparison.Ordinal) && File.Exists(program)
            ? program
            : null;
    }
}

/// <summary>The macOS side of the link: a copy Gatekeeper moved to a random read-only place.</summary>
public static class MacCliLink
{
    /// <summary>Whether the path lies under an <c>AppTranslocation</c> folder.</summary>
    public static bool IsTranslocated(string path) =>
        path.Contains("/AppTranslocation/", StringComparison.Ordinal);

    /// <summary>
    /// Whether a macOS path goes away on its own: it lies on a mounted disk image (under
    /// <c>/Volumes/</c>) or is a translocated copy. The MCP registration and the updater both
    /// refuse such a path.
    /// </summary>
    internal static bool IsTransient(string path) =>
        path.StartsWith("/Volumes/", StringComparison.Ordinal) || IsTranslocated(path);
}
