/*
 * Where qualelia's own command-line program (which also runs the MCP server) is found: its file
 * name on this platform. Finding it for a desktop client or for setup belongs with the CLI links.
 */
namespace Qualelia.Core.Clients;

/// <summary>qualelia's command-line program.</summary>
public static partial class McpServerLocator
{
    /// <summary>The program's file name: <c>qualelia</c>, <c>qualelia.exe</c> on Windows.</summary>
    public static string ExecutableName { get; } = OperatingSystem.IsWindows() ? "qualelia.exe" : "qualelia";
}
