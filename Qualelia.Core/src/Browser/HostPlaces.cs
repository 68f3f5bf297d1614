/*
 * Resolves, for one user and platform, where each supported browser keeps its profiles and where
 * the host registration file and Windows registry key belong. From and ForThisUser fill the roots
 * from environment variables and accept only absolute values. ForThisUser also fills any gaps from
 * the system's special folders. Slot folds browsers that read the same registration location onto
 * one representative, and ManifestFile, RegistryKey and SharingSlot all go through it.
 * ProfileFolders ignores slots and maps each browser to its own folders.
 */
using Qualelia.Core.Clients;

namespace Qualelia.Core.Browser;

/// <summary>
/// Where one user's browsers keep what naming them and their add-on takes.
/// </summary>
public sealed record HostPlaces(
    McpClientPlatform Platform,
    string? Home,
    string? ConfigHome,
    string? AppData,
    string? LocalAppData,
    string RegistryRoot) {
    /// <summary>The name a browser finds the host by.</summary>
    public const string HostName = "com.qualelia.browser";

    /// <summary>The registry's own root for this owner.</summary>
    public const string DefaultRegistryRoot = "Software";

    /// <summary>Every browser the host knows.</summary>
    public static IReadOnlyList<HostBrowser> Browsers { get; } = [
        HostBrowser.Chrome, HostBrowser.Chromium, HostBrowser.Edge,
        HostBrowser.Brave, HostBrowser.Firefox, HostBrowser.LibreWolf,
    ];

    /// <summary>
    /// Whether a browser reads add-ons from its profile folder rather than a machine-wide one.
    /// </summary>
    /// <remarks>
    /// Firefox and LibreWolf install a signed <c>.xpi</c> into the profile.
    /// </remarks>
    public static bool RunsFirefoxAddOn(HostBrowser browser) =>
        browser is HostBrowser.Firefox or HostBrowser.LibreWolf;

    /// <summary>What the account behind this process has.</summary>
    public static HostPlaces ForThisUser() {
        // Variables win, and special folders only fill roots the variables left null. AppData and
        // LocalAppData stay null off Windows, and ConfigHome stays null off Linux.
        var current = From(Environment.GetEnvironmentVariable, McpClientMachine.CurrentPlatform);
        return current with {
            // Each root falls back per variable.
            Home = current.Home ?? Folder(Environment.SpecialFolder.UserProfile),
            AppData = current.Platform != McpClientPlatform.Windows ? null
                : current.AppData ?? Folder(Environment.SpecialFolder.ApplicationData),
            LocalAppData = current.Platform != McpClientPlatform.Windows ? null
                : current.LocalAppData ?? Folder(Environment.SpecialFolder.LocalApplicationData),
            ConfigHome = current.Platform != McpClientPlatform.Linux ? null
                : current.ConfigHome ?? Under(current.Home ?? Folder(Environment.SpecialFolder.UserProfile), ".config"),
        };
    }

    /// <summary>Reads the roots out of <paramref name="variable" />.</summary>
    public static HostPlaces From(
        Func<string, string?> variable, McpClientPlatform platform, string registryRoot = DefaultRegistryRoot) {
        ArgumentNullException.ThrowIfNull(variable);
        ArgumentException.ThrowIfNullOrEmpty(registryRoot);
        return platform switch {
            McpClientPlatform.Windows => new(platform, Of("USERPROFILE"), null,
                Of("APPDATA"), Of("LOCALAPPDATA"), registryRoot),
            McpClientPlatform.Linux => new(platform, Of("HOME"),
                Of("XDG_CONFIG_HOME") ?? Under(Of("HOME"), ".config"), null, null, registryRoot),
            _ => new(platform, Of("HOME"), null, null, null, registryRoot),
        };
        // A variable counts only when it is non-empty and absolute for the target platform. For
        // example, with HOME=/home/a and a relative XDG_CONFIG_HOME, ConfigHome becomes
        // /home/a/.config.
        string? Of(string name)
            => variable(name) is { Length: > 0 } value && McpClientMachine.IsAbsolute(value, platform)
                ? value : null;
    }

    /// <summary>
    /// Which of a browser's used places <paramref name="browser" />'s own is.
    /// </summary>
    /// <remarks>
    /// Brave shares Chrome's on Windows and macOS and keeps its own on Linux. LibreWolf
    /// shares Firefox's everywhere.
    /// </remarks>
    public HostBrowser Slot(HostBrowser browser) => browser switch {
        HostBrowser.Brave when Platform is not McpClientPlatform.Linux => HostBrowser.Chrome,
        HostBrowser.LibreWolf => HostBrowser.Firefox,
        _ => browser,
    };

    /// <summary>Every browser whose used places are <paramref name="browser" />'s.</summary>
    public IReadOnlyList<HostBrowser> SharingSlot(HostBrowser browser)
        => [.. Browsers.Where(other => Slot(other) == Slot(browser))];

    /// <summary>The file a browser reads to find this host.</summary>
    public string ManifestFile(HostBrowser browser) {
        // Example: Brave on Windows takes Chrome's slot, so it gets
        // com.qualelia.browser_chrome.json, the same file as Chrome. On Linux Brave keeps its own
        // slot and folder.
        var slot = Slot(browser);
        // On Windows the file sits in a qualelia folder with the slot in its name, and RegistryKey
        // leads the browser to it. Elsewhere the name is fixed and the folder is the browser's
        // own. On Linux the Firefox slot uses ~/.mozilla rather than ConfigHome.
        return Platform switch {
            McpClientPlatform.Windows => Under(LocalAppData!, "qualelia", "NativeMessagingHosts", $"{HostName}_{slot.ToString().ToLowerInvariant()}.json"),
            McpClientPlatform.MacOS => Under(Home!, "Library", "Application Support", MacFolder(slot), "NativeMessagingHosts", $"{HostName}.json"),
            _ when slot == HostBrowser.Firefox
                => Under(Home!, ".mozilla", "native-messaging-hosts", $"{HostName}.json"),
            _ => Under(ConfigHome!, LinuxFolder(slot), "NativeMessagingHosts", $"{HostName}.json"),
        };
    }

    /// <summary>The key a Windows browser resolves the manifest file through, under HKCU.</summary>
    /// <remarks>
    /// Registered on Windows only: macOS and Linux locate that file from the user's
    /// configuration folder alone.
    /// </remarks>
    public string RegistryKey(HostBrowser browser) => Slot(browser) switch {
        HostBrowser.Chromium => $@"{RegistryRoot}\Chromium\NativeMessagingHosts\{HostName}",
        HostBrowser.Edge => $@"{RegistryRoot}\Microsoft\Edge\NativeMessagingHosts\{HostName}",
        HostBrowser.Firefox => $@"{RegistryRoot}\Mozilla\NativeMessagingHosts\{HostName}",
        _ => $@"{RegistryRoot}\Google\Chrome\NativeMessagingHosts\{HostName}",
    };

    /// <summary>
    /// The folders one browser keeps its profiles in.
    /// </summary>
    /// <remarks>
    /// Firefox and LibreWolf each own two folders on Linux: the classic <c>.mozilla</c> /
    /// <c>.librewolf</c> one and the XDG one.
    /// </remarks>
    public IReadOnlyList<string> ProfileFolders(HostBrowser browser) {
        // Each branch matches plain browser values, not slots, so Brave and LibreWolf get their
        // own profile folders even where they share a registration.
        IEnumerable<string?> folders = Platform switch {
            McpClientPlatform.Windows => browser switch {
                HostBrowser.Firefox => [Under(AppData!, "Mozilla", "Firefox", "Profiles")],
                HostBrowser.LibreWolf => [Under(AppData!, "librewolf", "Profiles")],
                _ => [Under(LocalAppData!, WindowsFolder(browser), "User Data")],
            },
            McpClientPlatform.MacOS => browser switch {
                HostBrowser.Firefox => [Under(Home!, "Library", "Application Support", "Firefox", "Profiles")],
                HostBrowser.LibreWolf => [Under(Home!, "Library", "Application Support", "librewolf", "Profiles")],
                _ => [Under(Home!, "Library", "Application Support", MacFolder(browser))],
            },
            _ => browser switch {
                HostBrowser.Firefox => [
                    Under(Home!, ".mozilla", "firefox"), Under(ConfigHome!, "mozilla", "firefox"),
                ],
                HostBrowser.LibreWolf => [Under(Home!, ".librewolf"), Under(ConfigHome!, "librewolf", "librewolf")],
                _ => [Under(ConfigHome!, LinuxFolder(browser))],
            },
        };
        // A null root makes Under return null, and those entries are dropped here, so a missing
        // root yields fewer folders rather than a broken path.
        return [.. folders.OfType<string>()];
    }

    /// <summary>
    /// The Firefox entry is reached only through ManifestFile, because ProfileFolders handles
    /// Firefox and LibreWolf itself on macOS.
    /// </summary>
    private static string MacFolder(HostBrowser browser) => browser switch {
        HostBrowser.Chromium => "Chromium",
        HostBrowser.Edge => "Microsoft Edge",
        HostBrowser.Brave => Path.Combine("BraveSoftware", "Brave-Browser"),
        HostBrowser.Firefox => "Mozilla",
        _ => Path.Combine("Google", "Chrome"),
    };

    /// <summary>
    /// Chrome and any unlisted browser fall to google-chrome. Firefox-family browsers never arrive
    /// here, because both callers branch them off first.
    /// </summary>
    private static string LinuxFolder(HostBrowser browser) => browser switch {
        HostBrowser.Chromium => "chromium",
        HostBrowser.Edge => "microsoft-edge",
        HostBrowser.Brave => Path.Combine("BraveSoftware", "Brave-Browser"),
        _ => "google-chrome",
    };

    /// <summary>
    /// Only ProfileFolders calls this. The Windows manifest path uses the lowercased slot name
    /// instead.
    /// </summary>
    private static string WindowsFolder(HostBrowser browser) => browser switch {
        HostBrowser.Chromium => "Chromium",
        HostBrowser.Edge => Path.Combine("Microsoft", "Edge"),
        HostBrowser.Brave => Path.Combine("BraveSoftware", "Brave-Browser"),
        _ => Path.Combine("Google", "Chrome"),
    };

    /// <summary>
    /// A null root yields null instead of throwing, so callers can build paths from optional roots
    /// and filter them afterwards.
    /// </summary>
    private static string? Under(string? root, params string[] parts) => root is null ? null : Path.Combine([root, .. parts]);

    /// <summary>
    /// An empty or not fully qualified special folder counts as absent, matching the absolute-only
    /// rule applied to variables.
    /// </summary>
    private static string? Folder(Environment.SpecialFolder folder) {
        var value = Environment.GetFolderPath(folder);
        return value is { Length: > 0 } && Path.IsPathFullyQualified(value) ? value : null;
    }
}
