/*
 * Finds the qualelia program an MCP registration (or a browser's host manifest) should name: for
 * an AppImage, the home link in front of it, with the step that makes or re-points that link; for
 * the desktop app, qualelia beside it or else on PATH; for setup from the command line, the
 * running program. A copy on a macOS disk image or translocated is transient and never named.
 */
using System.Diagnostics.CodeAnalysis;
using Qualelia.Core.Launch;
using Qualelia.Core.Linking;

namespace Qualelia.Core.Clients;

public static partial class McpServerLocator
{
    /// <summary>What the desktop app registers: through the AppImage's link, or qualelia beside it or on PATH.</summary>
    public static bool TryForDesktop(
        string appDirectory, McpAppImage? appImage, string? pathVariable,
        [NotNullWhen(true)] out McpBridgeTarget? target, out string error)
    {
        error = string.Empty;
        target = null;
        if (appImage is not null)
        {
            target = ThroughLink(appImage);
            return true;
        }

        var beside = Path.Combine(appDirectory, ExecutableName);
        if (File.Exists(beside) || RunProgram.TryResolve(ExecutableName, pathVariable, appDirectory, null, out beside, out _))
            return Named(beside, out target, out error);

        error = $"{ExecutableName} is neither beside the app in {appDirectory} nor on PATH";
        return false;
    }

    /// <summary>What <c>qualelia setup</c> registers: the link of its AppImage, or the program running.</summary>
    public static bool TryForSetup(
        string processPath, McpAppImage? appImage,
        [NotNullWhen(true)] out McpBridgeTarget? target, out string error)
    {
        error = string.Empty;
        target = appImage is null ? null : ThroughLink(appImage);
        return target is not null || Named(processPath, out target, out error);
    }

    /// <summary>Whether the path goes away on its own: a macOS disk image or a translocated copy.</summary>
    public static bool IsTransient(string path, McpClientPlatform platform) =>
        platform is McpClientPlatform.MacOS && MacCliLink.IsTransient(path);

    private static bool Named(string program, [NotNullWhen(true)] out McpBridgeTarget? target, out string error)
    {
        target = null;
        error = string.Empty;
        if (IsTransient(program, McpClientMachine.CurrentPlatform))
        {
            error = $"{program} runs from a disk image or a copy macOS made; move qualelia to Applications first";
            return false;
        }
        target = new(new McpServerCommand(program, []), null, null);
        return true;
    }

    // The link is named whatever it holds now; the step that makes it right comes along.
    private static McpBridgeTarget ThroughLink(McpAppImage appImage)
    {
        var status = appImage.Link.Read();
        McpBridgeLink? link = status.State switch
        {
            CliLinkState.ThisCopy => null,
            CliLinkState.Absent => new(appImage.Link, appImage.Image, McpLinkChange.Create, string.Empty),
            CliLinkState.OtherCopy => new(appImage.Link, appImage.Image, McpLinkChange.Repoint, status.Program ?? "another copy"),
            _ => new(appImage.Link, appImage.Image, McpLinkChange.Replace, "not qualelia's link"),
        };
        return new(new McpServerCommand(appImage.Link.LinkPath, []), link,
            link is null ? null : $"{appImage.Link.LinkPath} is made when connecting");
    }
}
