/*
 * Builds, for each supported client, the paths where its server settings may live on a given
 * machine, and records how that file is written. Each static location holds a Candidates function
 * that builds paths from the machine's home, app-data folders and variables. Under joins them with
 * the platform's separator, and UnderSet first drops roots that are not absolute. PathOn, Folders
 * and MovedOn call these functions afresh with the machine they are given, so nothing is cached
 * and the results follow whatever the machine reports at that moment.
 */
namespace Qualelia.Core.Clients;

/// <param name="Format">How the responding client's file is written.</param>
/// <param name="ServersKey">What its servers are set under.</param>
/// <param name="Candidates">The first one present is the one that answers.</param>
/// <param name="MovedBy">Variables that move the client's file away from its usual place; see
/// <see cref="MovedOn"/>.</param>
public sealed record McpConfigLocation(McpConfigFormat Format, string ServersKey,
    Func<McpClientMachine, IReadOnlyList<string>> Candidates)
{
    /// <summary>
    /// Empty by default, so MovedOn returns null for such a client; the listed variables are only
    /// checked here and change a path only where a candidate function reads them itself.
    /// </summary>
    public IReadOnlyList<string> MovedBy { get; init; } = [];

    /// <summary>
    /// Folders owned by the client beyond the candidates' own; only the desktop client sets this,
    /// and only on Windows does it return anything.
    /// </summary>
    public Func<McpClientMachine, IReadOnlyList<string>> Packages { get; init; }
        = _ => [];

    /// <summary>The folder of each candidate file, followed by the client's package folders.</summary>
    public IReadOnlyList<string> Folders(McpClientMachine machine)
    {
        ArgumentNullException.ThrowIfNull(machine);
        var separators = machine.Platform == McpClientPlatform.Windows
            ? (char[]) ['\\', '/']
            : ['/'];
        List<string> folders = [.. Candidates(machine)
            .Select(path => path[..path.LastIndexOfAny(separators)])];
        // Package folders always come after every candidate folder, and an empty candidate list
        // leaves only them.
        folders.AddRange(Packages(machine));
        return folders;
    }

    /// <summary>The first variable of <see cref="MovedBy"/> that is set and does not merely name
    /// its default, or null.</summary>
    public string? MovedOn(McpClientMachine machine)
    {
        ArgumentNullException.ThrowIfNull(machine);
        // The first qualifying variable in MovedBy order is the one reported.
        return MovedBy.FirstOrDefault(variable =>
        {
            var value = machine.Variable(variable);
            // An empty value counts as unset, like a missing one.
            return value is { Length: > 0 } && !NamesItsDefault(machine, variable, value);
        });
    }

    /// <summary>Read the moment a client opens its servers: the file that answers, and where a write
    /// will go. Not read at construction - this executable outlives the client it serves.</summary>
    public string? PathOn(McpClientMachine machine)
    {
        ArgumentNullException.ThrowIfNull(machine);
        var files = Candidates(machine);
        // With no candidates there is nowhere to read or write, so the result is null. Otherwise
        // the first existing file answers, and when none exists the last candidate becomes the
        // write target. On Windows with both app-data folders known, the desktop client's list
        // puts the packaged file first and the %APPDATA% one last, so a fresh write goes to the
        // %APPDATA% file.
        return files.Count == 0
            ? null
            : files.FirstOrDefault(File.Exists)
                ?? files[^1];
    }

    // $CODEX_HOME replaces ~/.codex rather than nesting under it.
    private static IReadOnlyList<string> CodexFile(McpClientMachine machine)
    {
        var home = machine.Variable("CODEX_HOME");
        // An empty CODEX_HOME counts as unset; a relative one yields no candidate rather than the
        // default, so PathOn returns null.
        return string.IsNullOrEmpty(home)
            ? Under(machine, machine.Home, ".codex", "config.toml")
            : UnderSet(machine, home, "config.toml");
    }

    // $GEMINI_CLI_HOME stands in for the home folder: the file is still under .gemini within it.
    private static IReadOnlyList<string> GeminiFile(McpClientMachine machine)
    {
        var home = machine.Variable("GEMINI_CLI_HOME");
        // A relative GEMINI_CLI_HOME likewise gives an empty list and does not fall back to the
        // real home folder.
        return string.IsNullOrEmpty(home)
            ? Under(machine, machine.Home, ".gemini", "settings.json")
            : UnderSet(machine, home, ".gemini", "settings.json");
    }

    // Under %APPDATA% on Windows, under ~/.config everywhere else.
    private static IReadOnlyList<string> DevinFile(McpClientMachine machine) =>
        machine.Platform == McpClientPlatform.Windows
            ? Under(machine, machine.AppData, "devin", "mcp_config.json")
            : Under(machine, machine.Home, ".config", "devin", "mcp_config.json");

    /// <summary>
    /// On platforms other than Windows and macOS, a non-empty absolute XDG_CONFIG_HOME replaces
    /// ~/.config in the path. The two variables in this client's MovedBy never change the
    /// candidate; they are only reported through MovedOn.
    /// </summary>
    private static IReadOnlyList<string> VsCodeFile(McpClientMachine machine) =>
        machine.Platform switch
        {
            McpClientPlatform.Windows =>
                Under(machine, machine.AppData, "Code", "User", "mcp.json"),
            McpClientPlatform.MacOS =>
                Under(machine, machine.Home, "Library", "Application Support", "Code", "User", "mcp.json"),
            _ => machine.Variable("XDG_CONFIG_HOME") is { Length: > 0 } xdg
                ? UnderSet(machine, xdg, "Code", "User", "mcp.json")
                : Under(machine, machine.Home, ".config", "Code", "User", "mcp.json"),
        };

    /// <summary>On Windows the packaged app's redirected file comes first, then the one under
    /// %APPDATA%.</summary>
    private static IReadOnlyList<string> ClaudeDesktopFiles(McpClientMachine machine)
    {
        // A null AppData on Windows falls to the empty default even when LocalAppData is known,
        // while a null LocalAppData alone only drops the packaged entry, because Under returns
        // nothing for a null root.
        return machine.Platform switch
        {
            McpClientPlatform.Windows when machine.AppData is not null =>
            [
                .. Under(machine, machine.LocalAppData, "Packages", ClaudeDesktopPackage,
                    "LocalCache", "Roaming", "Claude", "claude_desktop_config.json"),
                .. Under(machine, machine.AppData, "Claude", "claude_desktop_config.json"),
            ],
            McpClientPlatform.MacOS =>
                Under(machine, machine.Home, "Library", "Application Support", "Claude",
                    "claude_desktop_config.json"),
            _ => Array.Empty<string>(),
        };
    }

    /// <summary>A root taken from a variable is used only when absolute.</summary>
    private static IReadOnlyList<string> UnderSet(McpClientMachine machine, string root,
        params ReadOnlySpan<string> parts)
    {
        // Absoluteness is judged by the rules of the machine's platform, which is passed in.
        return !McpClientMachine.IsAbsolute(root, machine.Platform)
            ? Array.Empty<string>()
            : Under(machine, root, parts);
    }

    // XDG_CONFIG_HOME set to ~/.config off Windows names the default rather than a move.
    private static bool NamesItsDefault(McpClientMachine machine, string variable, string value) =>
        variable == "XDG_CONFIG_HOME" && machine.Platform != McpClientPlatform.Windows
        && Under(machine, machine.Home, ".config") is [var config]
        && String.Equals(value.TrimEnd('/'), config, StringComparison.Ordinal);

    private static IReadOnlyList<string> ClaudeDesktopPackages(McpClientMachine machine)
    {
        return machine.Platform == McpClientPlatform.Windows
            ? Under(machine, machine.LocalAppData, "Packages", ClaudeDesktopPackage)
            : Array.Empty<string>();
    }

    private static IReadOnlyList<string> Under(McpClientMachine machine, string? root,
        params ReadOnlySpan<string> parts)
    {
        // A null root, such as an unknown home or app-data folder, yields no path, so an entry
        // spread into a candidate list simply disappears.
        if (root is null)
            return Array.Empty<string>();
        var windows = machine.Platform == McpClientPlatform.Windows;
        var trimmed = windows ? root.TrimEnd('\\', '/') : root.TrimEnd('/');
        var joined = string.Join(windows ? '\\' : '/', (string[]) [trimmed, .. parts]);
        // Always zero or one path, which NamesItsDefault's one-element pattern depends on.
        return [joined];
    }

    /// <summary>
    /// Shared by the packaged file's path and the package folder that Folders reports, so both
    /// change together.
    /// </summary>
    public const string ClaudeDesktopPackage = "Claude_pzs8sxrjxfjjc";
    /// <summary>
    /// The servers key most clients use; the TOML client and the one keyed by "servers" set their
    /// own.
    /// </summary>
    private const string _mcpServers = "mcpServers";
    private const string _claudeDesktopFile = "claude_desktop_config.json";

    // Claude Code: ~/.claude.json holds the user's own MCP servers.
    public static McpConfigLocation ClaudeCode { get; } = new(
        Format: McpConfigFormat.Json,
        ServersKey: _mcpServers,
        Candidates: machine => Under(machine, machine.Home, ".claude.json"))
    {
        MovedBy = ["CLAUDE_CONFIG_DIR"],
    };

    // Codex: ~/.codex/config.toml, or the folder $CODEX_HOME replaces it with. That value must be
    // absolute.
    public static McpConfigLocation Codex { get; } = new(
        Format: McpConfigFormat.Toml,
        ServersKey: "mcp_servers",
        Candidates: machine => CodexFile(machine));

    // Gemini CLI: ~/.gemini/settings.json, or the same under $GEMINI_CLI_HOME.
    public static McpConfigLocation GeminiCli { get; } = new(
        Format: McpConfigFormat.Json,
        ServersKey: _mcpServers,
        Candidates: machine => GeminiFile(machine));

    // Devin: ~/.config/devin/mcp_config.json, or under %APPDATA% on Windows. An XDG_CONFIG_HOME set
    // off Windows to anything but ~/.config counts as a move.
    public static McpConfigLocation Devin { get; } = new(
        Format: McpConfigFormat.Json,
        ServersKey: _mcpServers,
        Candidates: machine => DevinFile(machine))
    {
        MovedBy = ["XDG_CONFIG_HOME"],
    };

    // VS Code: mcp.json in the User folder, with its servers under "servers".
    public static McpConfigLocation VsCode { get; } = new(
        Format: McpConfigFormat.Json,
        ServersKey: "servers",
        Candidates: machine => VsCodeFile(machine))
    {
        MovedBy = ["VSCODE_APPDATA", "VSCODE_PORTABLE"],
    };

    /// <summary>
    /// No variable moves this file and its path is the same on every platform, so MovedOn returns
    /// null for it.
    /// </summary>
    public static McpConfigLocation Cursor { get; } = new(
        Format: McpConfigFormat.Json,
        ServersKey: _mcpServers,
        Candidates: machine => Under(machine, machine.Home, ".cursor", "mcp.json"));

    // Claude Desktop: the packaged app's redirected file or the plain one.
    public static McpConfigLocation ClaudeDesktop { get; } = new(
        Format: McpConfigFormat.Json,
        ServersKey: _mcpServers,
        Candidates: machine => ClaudeDesktopFiles(machine))
    {
        Packages = machine => ClaudeDesktopPackages(machine),
    };
}

/// <summary>
/// A server in a client's file: its handle on this machine, its name, and which of the client's own
/// fields a merge for that name would write.
/// </summary>
public sealed record McpListedEntry(string Handle, string? Name, string Field);
