/*
 * Describes one MCP client as an immutable record: the platforms it has a configuration on, where
 * it is installed and configured, which environment markers it resolves, and how its own
 * command-line tool is invoked. RunsOn tests a platform against the Platforms flag set through a
 * private mapping in which any platform other than Windows or macOS counts as Linux.
 * ExpansionMarkers adds the Windows-only markers only when the platform is Windows. AddArguments
 * and RemoveArguments both place Scope straight after the verb, so removal addresses the same
 * storage the add used; removal leaves out AddOptions. The record keeps no state beyond its
 * init-only properties, so these methods can be called in any order.
 */
namespace Qualelia.Core.Clients;

/// <summary>
/// One client that qualelia can sit in front of as an MCP server, with the ways one finds and configures it.
/// </summary>
/// <remarks>
/// <para>
/// How the client's document is read is carried by <see cref="McpWiring"/>.
/// </para>
/// <para>
/// Whether the client resolves <c>%VAR%</c> markers referenced in the document is part of this record rather than of
/// <see cref="McpWiring"/>, which says how the document is read and not what it contains: <see cref="Expands"/> and
/// <see cref="ExpandsOnWindows"/> say which markers this client resolves, and on which platform.
/// </para>
/// </remarks>
public sealed record McpClient(
    string Id,
    string DisplayName,
    McpWiring Wiring,
    string Executable)
{
    /// <summary>
    /// Identifies the Claude Code client. A constant here so callers do not each carry the bare string.
    /// </summary>
    internal const string ClaudeCodeId = "claude-code";

    /// <summary>The platforms this client's configuration exists on.</summary>
    public McpClientPlatforms Platforms { get; init; } = McpClientPlatforms.All;

    /// <summary>
    /// Folders to look in for the client being installed at all. Each may carry the name of an environment variable.
    /// </summary>
    public IReadOnlyList<string> InstallFolders { get; init; } = [];

    /// <summary>Where the configuration document is kept on each platform.</summary>
    public McpConfigLocation Configuration { get; init; }

    /// <summary>
    /// The arguments that select how the CLI stores the entry — where it goes for this client. Only meaningful for wiring that
    /// uses a CLI, and placed between <c>add</c> and the server name; empty for a client whose document is edited instead.
    /// </summary>
    public IReadOnlyList<string> Scope { get; init; } = [];

    /// <summary>
    /// Further arguments the CLI takes when adding the server, placed after <see cref="Scope"/> and before the name. Only
    /// meaningful for wiring that uses a CLI; empty otherwise.
    /// </summary>
    public IReadOnlyList<string> AddOptions { get; init; } = [];

    /// <summary>
    /// Whether the program goes before the <c>--</c> separator rather than after it, in the arguments
    /// <see cref="AddArguments"/> builds.
    /// </summary>
    public bool ProgramBeforeSeparator { get; init; }

    /// <summary>
    /// Whether the client's entry is typed. Defaults false.
    /// </summary>
    public bool TypedEntry { get; init; }

    /// <summary>
    /// The interpreter the executable is run through, where it is not run directly.
    /// </summary>
    public string? Launcher { get; init; }

    /// <summary>The bundle that macOS resolves an application by, where the executable is inside it.</summary>
    public string? MacApp { get; init; }

    /// <summary>
    /// Every executable the client can be started by. Empty where <see cref="Executable"/> is the whole of it.
    /// </summary>
    public IReadOnlyList<string> Programs { get; init; } = [];

    /// <summary>The names its installation registers under.</summary>
    public IReadOnlyList<string> Packages { get; init; } = [];

    /// <summary>Folders that name the installation outright.</summary>
    public IReadOnlyList<string> ProgramFolders { get; init; } = [];

    /// <summary>The markers this client resolves, where it consults the environment at all.</summary>
    public IReadOnlyList<string> Expands { get; init; } = [];

    /// <summary>
    /// Markers this client resolves only on Windows. Kept apart from <see cref="Expands"/> because they apply on that platform
    /// alone.
    /// </summary>
    public IReadOnlyList<string> ExpandsOnWindows { get; init; } = [];

    /// <summary>
    /// Whether the client starts the server only from a folder it trusts rather than from anywhere it is run from.
    /// </summary>
    public bool StartsOnlyInTrustedFolders { get; init; }

    /// <summary>
    /// Whether the client reads its configuration only when it launches, and so must be restarted for what qualelia wrote to
    /// take effect.
    /// </summary>
    public bool ReadsAtLaunch { get; init; }

    /// <summary>
    /// The form this client's install link writes the server entry in.
    /// </summary>
    public McpInstallLinkFormat InstallLink { get; init; }

    /// <summary>Whether this client has a configuration on the platform.</summary>
    public bool RunsOn(McpClientPlatform platform) => (Platforms & Flag(platform)) is not 0;

    /// <summary>
    /// <see cref="Expands"/>, plus <see cref="ExpandsOnWindows"/> where the platform is Windows.
    /// </summary>
    public IReadOnlyList<string> ExpansionMarkers(McpClientPlatform platform) =>
        platform is McpClientPlatform.Windows ? [.. Expands, .. ExpandsOnWindows] : Expands;

    /// <summary>
    /// The arguments the CLI takes to add qualelia:
    /// <c>mcp add [scope] [options] qualelia -- &lt;program&gt; &lt;args…&gt;</c>, with the program placed ahead of the
    /// separator where <see cref="ProgramBeforeSeparator"/> says so.
    /// </summary>
    public IReadOnlyList<string> AddArguments(McpServerRegistration server)
    {
        // Guards the registration before its command line is read, so a null server fails here and
        // not partway through building the list.
        ArgumentNullException.ThrowIfNull(server);

        // The command line is read once and shared by both branches. Its first element is taken as
        // the program and the rest as that program's arguments, so it must hold at least one
        // element.
        IReadOnlyList<string> command = server.CommandLine();
        // The order is fixed: verb, then Scope, then AddOptions, then the server name. The name is
        // always "qualelia", matching the name RemoveArguments removes. The trailing comma is only
        // layout.
        List<string> arguments = ["mcp", "add", .. Scope, .. AddOptions, "qualelia",];

        // Example with Scope ["-s", "user"], no AddOptions and a command of ["prog", "a"]. This
        // branch yields mcp add -s user qualelia prog -- a, and the other branch yields mcp add -s
        // user qualelia -- prog a.
        if (ProgramBeforeSeparator)
        {
            // Only the program moves ahead of the separator. Every remaining element stays after
            // it, so by the usual meaning of -- the CLI does not take them as its own options.
            arguments.AddRange([command[0], "--", .. command.Skip(1)]);
        }
        else
        {
            // The default case: the whole command, program included, follows the separator.
            arguments.AddRange(["--", .. command]);
        }

        // A new list is built on every call, so no two callers share or change the same arguments.
        return arguments;
    }

    /// <summary>The arguments the CLI takes to remove qualelia.</summary>
    public IReadOnlyList<string> RemoveArguments() =>
        ["mcp", "remove", .. Scope, "qualelia",];

    /// <summary>Maps a platform to its flag.</summary>
    private static McpClientPlatforms Flag(McpClientPlatform platform) => platform switch
    {
        McpClientPlatform.Windows => McpClientPlatforms.Windows,
        McpClientPlatform.MacOS => McpClientPlatforms.MacOS,
        _ => McpClientPlatforms.Linux
    };
}
