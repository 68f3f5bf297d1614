/*
 * Names the data home and the files under it. Resolve picks the home: the folder given, else
 * QUALELIA_HOME, else a "qualelia" folder in the user's local data folder. Every other member
 * is a fixed path under a home already resolved; nothing here creates or reads a file.
 */
namespace Qualelia.Core.Audit;

/// <summary>Where the app and the command line keep their shared files.</summary>
public static partial class QualeliaHome
{
    /// <summary>The environment variable that moves the home.</summary>
    public const string Variable = "QUALELIA_HOME";

    /// <summary>The home as a full path: <paramref name="home"/> when given, else QUALELIA_HOME, else the per-user data folder.</summary>
    public static string Resolve(string? home)
    {
        if (string.IsNullOrWhiteSpace(home))
            home = Environment.GetEnvironmentVariable(Variable);
        if (string.IsNullOrWhiteSpace(home))
            home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "qualelia");
        return Path.GetFullPath(home);
    }

    /// <summary>The app's settings, app.toml.</summary>
    public static string SettingsPath(string home) => Path.Combine(home, "app.toml");

    public static string RecentPath(string home) => Path.Combine(home, "recent.toml");

    /// <summary>The agent rules every vault shares.</summary>
    public static string SharedAgentsPath(string home) => Path.Combine(home, "agents.toml");

    /// <summary>The folder of each vault's own agent rules, one .toml per vault.</summary>
    public static string AgentsDirectory(string home) => Path.Combine(home, "agents");

    /// <summary>The file holding this computer's random home id.</summary>
    public static string HomeIdPath(string home) => Path.Combine(home, "home-id");

    public static string ProjectsPath(string home) => Path.Combine(home, "projects.json");

    public static string RecommendationsPath(string home) => Path.Combine(home, "recommendations.json");

    /// <summary>The retired policy file, read only to say it is no longer used.</summary>
    public static string PolicyPath(string home) => Path.Combine(home, "policy.toml");

    public static string AccountPath(string home) => Path.Combine(home, "account.json");

    public static string PendingSignInsPath(string home) => Path.Combine(home, "pending-sign-ins.json");

    public static string CrashReportsPath(string home) => Path.Combine(home, "crash-reports");

    /// <summary>The folder of per-vault state kept outside the vault.</summary>
    internal static string VaultsDirectory(string home) => Path.Combine(home, "vaults");
}
