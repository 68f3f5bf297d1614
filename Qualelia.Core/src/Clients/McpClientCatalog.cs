/*
 * Keeps one fixed, ordered list of the clients that can be wired, each built from an id, a display
 * name, a wiring kind and a fourth constructor value, with the rest set through init properties.
 * For filters that list by platform and keeps its order, and Find looks an entry up by id. Both
 * read the same shared list and never change it.
 */
namespace Qualelia.Core.Clients;

/// <summary>
/// The clients Qualelia knows how to wire MCP for, in order.
///
/// Each searches where its users install it, because a macOS window launched from
/// the Dock or from Spotlight inherits <c>PATH</c> from the launch daemon, and none
/// of these folders are on that.
/// </summary>
public static class McpClientCatalog
{
    /// <summary>
    /// A const is compiled into every assembly that reads it, so a new value reaches callers in
    /// other assemblies only once they are rebuilt.
    /// </summary>
    public const string ServerName = "qualelia";

    /// <summary>
    /// Built once and handed out as the same instance on every read. The first four entries use
    /// OwnCli and list install folders to search. The last three use ConfigFile and name a launcher
    /// or a macOS app bundle instead. Only the last entry sets Platforms, limiting it to Windows
    /// and macOS. Two entries both list the program name "claude", so a program name alone does not
    /// tell them apart.
    /// </summary>
    public static IReadOnlyList<McpClient> All { get; } = [
        new McpClient("claude-code", "Claude Code", McpWiring.OwnCli, "claude")
        {
            // A window started from the Dock or Spotlight does not have these folders on its PATH,
            // so they are listed here for the search. ProgramFolders below starts with a slash
            // rather than the tilde.
            InstallFolders = ["~/.local/bin", "/opt/homebrew/bin", "/usr/local/bin"],
            Configuration = McpConfigLocation.ClaudeCode,
            Programs = ["claude"],
            ProgramFolders = ["/.local/share/claude/versions/"],
            Packages = ["@anthropic-ai/claude-code"],
            Scope = ["--scope", "user"],
            AddOptions = ["--transport", "stdio"],
            Expands = ["${"],
        },
        new McpClient("codex", "Codex", McpWiring.OwnCli, "codex")
        {
            InstallFolders = ["~/.local/bin", "/opt/homebrew/bin", "/usr/local/bin"],
            Configuration = McpConfigLocation.Codex,
            Programs = ["codex", "codex-*"],
        },
        new McpClient("gemini-cli", "Gemini CLI", McpWiring.OwnCli, "gemini")
        {
            InstallFolders = ["/opt/homebrew/bin", "/usr/local/bin", "/opt/local/bin"],
            Configuration = McpConfigLocation.GeminiCli,
            Programs = ["gemini"],
            Packages = ["@google/gemini-cli"],
            Scope = ["--scope", "user"],
            ProgramBeforeSeparator = true,
            Expands = ["$"],
            ExpandsOnWindows = ["%"],
            StartsOnlyInTrustedFolders = true,
        },
        new McpClient("devin", "Devin", McpWiring.OwnCli, "devin")
        {
            InstallFolders = ["~/.local/bin", "/opt/homebrew/bin", "/usr/local/bin"],
            Configuration = McpConfigLocation.Devin,
            Programs = ["devin"],
            Scope = ["-s", "user"],
            Expands = ["${"],
        },
        new McpClient("vscode", "VS Code", McpWiring.ConfigFile, null)
        {
            Configuration = McpConfigLocation.VsCode,
            TypedEntry = true,
            Launcher = "code",
            MacApp = "Visual Studio Code.app",
            Programs = ["code"],
            Expands = ["${"],
            InstallLink = McpInstallLinkFormat.VsCode,
        },
        new McpClient("cursor", "Cursor", McpWiring.ConfigFile, null)
        {
            Configuration = McpConfigLocation.Cursor,
            Launcher = "cursor",
            MacApp = "Cursor.app",
            Programs = ["cursor"],
            Expands = ["${"],
            ReadsAtLaunch = true,
            InstallLink = McpInstallLinkFormat.Cursor,
        },
        new McpClient("claude-desktop", "Claude Desktop", McpWiring.ConfigFile, null)
        {
            Platforms = McpClientPlatforms.Windows | McpClientPlatforms.MacOS,
            Configuration = McpConfigLocation.ClaudeDesktop,
            MacApp = "Claude.app",
            Programs = ["claude"],
            ReadsAtLaunch = true,
        },
    ];

    /// <summary>
    /// The spread builds a new list on every call, in catalog order. It is empty when no client
    /// runs on the platform.
    /// </summary>
    public static IReadOnlyList<McpClient> For(McpClientPlatform platform) =>
        [.. All.Where(client => client.RunsOn(platform))];

    /// <summary>
    /// Ids are matched ordinally while ignoring case, so "VSCODE" finds the vscode entry. An
    /// unknown id or a null id returns null.
    /// </summary>
    public static McpClient? Find(string id) => All.FirstOrDefault(client =>
        string.Equals(client.Id, id, StringComparison.OrdinalIgnoreCase));
}
