/*
 * The databases KeePassXC last opened on this computer, read from the "LastOpenedDatabases" line
 * of its settings file in the place each platform keeps it. Only files that still exist are given;
 * a missing or unreadable settings file gives none.
 */
namespace Qualelia.Core.Recent;

/// <summary>What KeePassXC last opened here, so the welcome screen can offer it.</summary>
public static class KeePassXcRecent
{
    /// <summary>The running platform's KeePassXC files.</summary>
    internal static KeePassXcPlatform Running =>
        OperatingSystem.IsWindows() ? KeePassXcPlatform.Windows
        : OperatingSystem.IsMacOS() ? KeePassXcPlatform.MacOS
        : KeePassXcPlatform.Linux;

    /// <summary>The database files KeePassXC last opened, newest first, that are still there.</summary>
    public static IReadOnlyList<string> LastOpened() => LastOpened(Running);

    internal static IReadOnlyList<string> LastOpened(KeePassXcPlatform platform)
    {
        foreach (var settings in SettingsFiles(platform))
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(settings);
            }
            catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
            {
                continue;
            }
            const string key = "LastOpenedDatabases=";
            if (lines.FirstOrDefault(line => line.StartsWith(key, StringComparison.Ordinal)) is { } found)
                return [.. found[key.Length..].Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                    .Select(path => path.Trim('"'))
                    .Where(path => Path.IsPathFullyQualified(path) && File.Exists(path))
                    .Distinct(StringComparer.Ordinal)];
        }
        return [];
    }

    private static IEnumerable<string> SettingsFiles(KeePassXcPlatform platform)
    {
        var user = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        switch (platform)
        {
            case KeePassXcPlatform.Windows:
                yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "KeePassXC", "keepassxc.ini");
                yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "KeePassXC", "keepassxc.ini");
                break;
            case KeePassXcPlatform.MacOS:
                yield return Path.Combine(user, "Library", "Application Support", "keepassxc", "keepassxc.ini");
                break;
            default:
                var cache = Environment.GetEnvironmentVariable("XDG_CACHE_HOME") is { Length: > 0 } xdgCache ? xdgCache : Path.Combine(user, ".cache");
                var config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") is { Length: > 0 } xdgConfig ? xdgConfig : Path.Combine(user, ".config");
                yield return Path.Combine(cache, "keepassxc", "keepassxc.ini");
                yield return Path.Combine(config, "keepassxc", "keepassxc.ini");
                break;
        }
    }
}
