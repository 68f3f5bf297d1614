/*
 * Finds which MCP clients the catalog lists for a machine's platform and reads each found client's
 * registration, detecting all of them in parallel. A finding's Presence is computed on every
 * access: a detection problem wins, then Present maps to Connected and Absent to NotConnected, and
 * anything else, including no reading, maps to CannotTell with the reading's reason.
 * McpAppImage.ForThisProcess separately yields the running AppImage and its Linux command link, or
 * null.
 */
using System.Text.Json.Nodes;
using Qualelia.Core.Linking;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Clients;

/// <summary>Qualelia's own AppImage, and the command link behind it.</summary>
public sealed record McpAppImage(string Image, ICliLink Link)
{
    /// <summary>Null unless Qualelia itself is one.</summary>
    public static McpAppImage? ForThisProcess()
    {
        // The link needs Linux, a home folder and a parsable CoreInfo.Version, so missing any one
        // returns null.
        var linux = OperatingSystem.IsLinux();
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        if (!linux || string.IsNullOrEmpty(home) || !SemanticVersion.TryParse(CoreInfo.Version, out var version))
            return null;

        var target = CliLinks.TargetFor(
            home, AppContext.BaseDirectory,
            Environment.GetEnvironmentVariable("APPIMAGE"), Environment.GetEnvironmentVariable("APPDIR"));
        // A null target and one not running through an AppImage are both rejected by this pattern.
        if (target is not { ThroughAppImage: true })
            return null;

        return new(target.Program, new LinuxCliLink(home, target, version, Environment.GetEnvironmentVariable("PATH")));
    }
}

/// <summary>The command an MCP registration runs, and how it is kept current.</summary>
/// <param name="Server">The concrete bridge command plus file entry.</param>
/// <param name="Link">Null where the install does not write the command itself.</param>
/// <param name="Note">What to say in the list when there is no command behind the link.</param>
public sealed record McpBridgeTarget(McpServerCommand Server, McpBridgeLink? Link, string? Note);

/// <summary>What one client's registration is.</summary>
/// <param name="State">Its flag.</param>
/// <param name="Reason">Why it isn't, where one is known.</param>
public sealed record McpToolPresence(McpToolState State, string? Reason);

/// <summary>One tool as this machine has it.</summary>
public sealed record McpToolFinding(
    McpClient Tool, McpClientDetection Detection, McpEntryReading? Reading)
{
    /// <summary>Never cached.</summary>
    public McpToolPresence Presence =>
        Detection.Problem is { } problem
            ? new(McpToolState.Problem, problem)
            : Reading?.Presence switch
            {
                McpEntryPresence.Present => new(McpToolState.Connected, null),
                McpEntryPresence.Absent => new(McpToolState.NotConnected, null),
                _ => new(McpToolState.CannotTell, Reading?.Reason),
            };
}

/// <summary>Looks for every client on a machine and reads what its file registers.</summary>
public static class McpToolSurvey
{
    public static async Task<IReadOnlyList<McpToolFinding>> LookAsync(
        McpClientMachine machine, Qualelia.Core.Processes.IProcessRunner runner, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(machine);
        ArgumentNullException.ThrowIfNull(runner);

        // Checked before any task exists, so an already-cancelled call throws without starting
        // detection.
        cancellationToken.ThrowIfCancellationRequested();
        // Each tool gets its own LongRunning task because detection may block on processes through
        // the runner. The tasks take CancellationToken.None so all of them start. WaitAsync only
        // stops the wait on cancellation and leaves the tasks running. WhenAll keeps catalog
        // order, and OfType drops the null results for tools not found.
        return [.. (await Task.WhenAll(McpClientCatalog.For(machine.Platform).Select(tool => Task.Factory.StartNew(
                () => Look(tool, machine, runner, McpClientConfig.Read, cancellationToken),
                cancellationToken: CancellationToken.None,
                creationOptions: TaskCreationOptions.LongRunning,
                scheduler: TaskScheduler.Default))).WaitAsync(cancellationToken).ConfigureAwait(false))
            .OfType<McpToolFinding>()];
    }

    /// <summary>
    /// The reader is a parameter; LookAsync always passes McpClientConfig.Read.
    /// </summary>
    internal static McpToolFinding? Look(
        McpClient tool, McpClientMachine machine, Qualelia.Core.Processes.IProcessRunner runner,
        Func<McpClient, McpClientMachine, McpEntryReading> read, CancellationToken cancellationToken)
    {
        var detection = McpClientSetup.Detect(tool, machine, runner);
        // Cancellation noticed after detection returns null rather than throwing, so that tool is
        // dropped from the survey.
        if (!detection.Found || cancellationToken.IsCancellationRequested)
            return null;

        // The file is read only when detection reports no problem; otherwise Reading stays null
        // and Presence shows the problem.
        return new(tool, detection, detection.Problem is null ? read(tool, machine) : null);
    }
}
