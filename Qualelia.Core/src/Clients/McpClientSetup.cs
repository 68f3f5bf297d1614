/*
 * Decides whether an AI assistant client can be reached on a machine, builds a plan to register or
 * unregister the qualelia server with it, and carries that plan out. Detect yields a
 * McpClientDetection, either through the client's command-line program or through its
 * configuration folders. TryConnect and Remove turn that detection into a McpSetupPlan of link,
 * command and configuration-edit steps. Apply then walks the steps in order, stops at the first
 * failing one and reports any backup a configuration edit made. Plans rely on the detection's
 * Program or ConfigPath, so Detect must run before planning.
 */
namespace Qualelia.Core.Clients;

using System.Text.Json;
using System.Text.Json.Nodes;

using Qualelia.Core.Linking;
using Qualelia.Core.Processes;

/// <summary>Whether qualelia can do the agent's half of the work.</summary>
public sealed record McpClientDetection(
    McpClientPlatform Platform,
    bool Found,
    McpClientProgram? Program,
    string? ConfigPath,
    string? Problem);

/// <summary>
/// Said carries the text that explains a refusal or a failed link, and Backup the first backup path
/// any configuration edit reported.
/// </summary>
public sealed record McpSetupResult(McpSetupStatus Status, string? Said, string? Backup);

public static class McpClientSetup
{
    /// <summary>
    /// Bounds the commands that change a client's settings; the lighter --version probe in Detect
    /// gets the shorter ProbeTimeout below.
    /// </summary>
    public static readonly TimeSpan ClientTimeout = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan ProbeTimeout = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Command-wired clients count as found only when their program both locates and answers
    /// --version. File-wired clients count as found when IsInstalled sees them, but carry a Problem
    /// instead of a ConfigPath when the path cannot be trusted.
    /// </summary>
    public static McpClientDetection Detect(McpClient client, McpClientMachine machine, IProcessRunner runner)
    {
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(machine);
        ArgumentNullException.ThrowIfNull(runner);

        // Every return starts from this not-found result, so fields that are never set stay null
        // and Platform always matches the machine.
        McpClientDetection undecided = new(machine.Platform, false, null, null, null);

        if (client.Wiring == McpWiring.OwnCli)
        {
            if (!McpClientProgram.TryLocate(client, machine, out McpClientProgram? program, out string? trouble))
            {
                // A locate failure with a reason means something is on disk but unusable, so the
                // client is found with that Problem; a failure without a reason means not
                // installed.
                return trouble is null ? undecided : undecided with { Found = true, Problem = trouble };
            }

            // A program that locates but whose --version run reports the tool missing is treated
            // as absent.
            return program.Run(runner, ["--version"], ProbeTimeout).ToolFound
                ? undecided with { Found = true, Program = program }
                : undecided;
        }

        McpConfigLocation? location = client.Configuration;
        if (location is null || !IsInstalled(client, location, machine))
        {
            return undecided;
        }

        // A MovedOn override wins over a known path: ConfigPath stays null and Problem explains
        // why, so no plan edits a file the client may not read.
        string? moved = location.MovedOn(machine), path = location.PathOn(machine);
        string? problem = moved is not null ? $"{moved} is set, so {client.DisplayName} may keep its configuration where qualelia does not look"
            : path is null ? $"qualelia cannot tell where {client.DisplayName} keeps its configuration" : null;

        return problem is null ? undecided with { Found = true, ConfigPath = path } : undecided with { Found = true, Problem = problem };
    }

    /// <summary>
    /// Whether <paramref name="client"/> appears to be installed, whether or not qualelia can reach it.
    /// </summary>
    internal static bool LooksInstalled(McpClient client, McpClientMachine machine)
    {
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(machine);

        // Unlike Detect, this neither runs --version nor checks the path, so a client that has a
        // Problem still counts as installed.
        if (client.Wiring != McpWiring.OwnCli)
        {
            McpConfigLocation? location = client.Configuration;
            return location is not null && IsInstalled(client, location, machine);
        }

        // A located program, or a locate failure that carries a reason, both mean the client is
        // present.
        return McpClientProgram.TryLocate(client, machine, out _, out string? trouble) || trouble is not null;
    }

    /// <summary>
    /// Fails with a user-facing error when the detection cannot reach the client, or when the
    /// client would rewrite a word of the registered command line.
    /// </summary>
    public static bool TryConnect(
        McpClient client,
        McpClientDetection detection,
        McpServerRegistration registration,
        McpBridgeLink? link,
        [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out McpSetupPlan? plan,
        out string error)
    {
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(detection);
        ArgumentNullException.ThrowIfNull(registration);

        plan = null;

        if (Unreachable(client, detection) is { } problem)
        {
            error = problem;
            return false;
        }

        if (Rewritten(client, detection.Platform, registration) is { } rewritten)
        {
            error = rewritten;
            return false;
        }

        // The link step, when given, comes first, and Apply stops before touching the client if it
        // fails.
        List<McpSetupStep> steps = link is not null ? [link] : [];
        if (detection.Program is { } program)
        {
            // Removing first, and letting that removal fail, replaces any existing entry and still
            // works when there is none; only the add must succeed.
            steps.Add(new McpClientCommand(program, client.Executable, client.RemoveArguments(), MayFail: true));
            steps.Add(new McpClientCommand(program, client.Executable, client.AddArguments(registration), MayFail: false));
        }
        else
        {
            // ConfigPath is non-null here because Unreachable has already rejected detections that
            // have neither a Program nor a ConfigPath.
            steps.Add(Edit(client, detection.ConfigPath!, registration.FileEntry(client.TypedEntry)));
        }

        plan = new McpSetupPlan(client, McpSetupAction.Connect, steps);
        error = string.Empty;
        return true;
    }

    /// <summary>
    /// Unlike TryConnect, an unreachable client throws ArgumentException; an Absent entry yields a
    /// plan with no steps.
    /// </summary>
    public static McpSetupPlan Remove(McpClient client, McpClientDetection detection, McpEntryReading reading)
    {
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(detection);
        ArgumentNullException.ThrowIfNull(reading);

        if (Unreachable(client, detection) is { } problem)
        {
            throw new ArgumentException(problem, nameof(detection));
        }

        if (reading.Presence is McpEntryPresence.Absent)
        {
            return new McpSetupPlan(client, McpSetupAction.Remove, []);
        }

        // The remove command is the whole plan here, so it must succeed.
        McpSetupStep step = detection.Program is { } program
            ? new McpClientCommand(program, client.Executable, client.RemoveArguments(), MayFail: false)
            : Edit(client, detection.ConfigPath!, null);

        return new McpSetupPlan(client, McpSetupAction.Remove, [step]);
    }

    /// <summary>
    /// Backup is the first backup path any configuration edit reported, and it is returned even
    /// after a later refusal, so callers can still point at the saved original.
    /// </summary>
    public static McpSetupResult Apply(McpSetupPlan plan, IProcessRunner runner)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(runner);

        if (plan.IsNotConnected)
        {
            return new McpSetupResult(McpSetupStatus.NotConnected, null, null);
        }

        string? backup = null;

        foreach (McpSetupStep step in plan.Steps)
        {
            if (step is McpBridgeLink bridge)
            {
                if (Apply(bridge) is { Status: not McpSetupStatus.Done } result)
                {
                    return result;
                }

                continue;
            }

            if (step is McpClientCommand command)
            {
                ProcessResult ran = command.Program.Run(runner, command.Arguments, ClientTimeout);
                // A tool that is missing at run time ends the plan as NotInstalled, even for a
                // command marked MayFail.
                if (!ran.ToolFound)
                {
                    return new McpSetupResult(McpSetupStatus.NotInstalled, null, backup);
                }

                if (!ran.Succeeded && !command.MayFail)
                {
                    // Standard error is preferred; if it has no non-blank line, the first line of
                    // standard output is used, otherwise Said is null.
                    return new McpSetupResult(McpSetupStatus.Refused, FirstLine(ran.StandardError) ?? FirstLine(ran.StandardOutput), backup);
                }

                continue;
            }

            if (step is not McpConfigEdit edit)
            {
                continue;
            }

            McpConfigOutcome outcome = McpConfigFile.Apply(edit);
            // ??= keeps the first backup, so a later edit cannot hide where the original was
            // saved.
            backup ??= outcome.Backup;

            if (outcome.Kind is McpConfigOutcomeKind.Refused)
            {
                return new McpSetupResult(McpSetupStatus.Refused, outcome.Problem, backup);
            }

            // A removal that changes nothing means the entry was not there and is reported as
            // NotConnected; an unchanged set falls through to Done.
            if (outcome.Kind is McpConfigOutcomeKind.Unchanged && edit.Entry is null)
            {
                return new McpSetupResult(McpSetupStatus.NotConnected, null, backup);
            }
        }

        return new McpSetupResult(McpSetupStatus.Done, null, backup);
    }

    /// <summary>
    /// Replaces or links according to Change, then reads the link back. Success needs both a Linked
    /// or AlreadyLinked outcome and a read-back state of ThisCopy, so a link that reports success
    /// but points elsewhere still becomes LinkFailed.
    /// </summary>
    public static McpSetupResult Apply(McpBridgeLink link)
    {
        ArgumentNullException.ThrowIfNull(link);

        CliLinkResult result = link.Change is McpLinkChange.Replace ? link.Link.Replace() : link.Link.Link();
        bool linked = result.Outcome is CliLinkOutcome.Linked or CliLinkOutcome.AlreadyLinked;

        return linked && link.Link.Read().State is CliLinkState.ThisCopy
            ? new McpSetupResult(McpSetupStatus.Done, null, null)
            : new McpSetupResult(McpSetupStatus.LinkFailed, LinkFailure(link.Link, result), null);
    }

    /// <summary>
    /// Checks markers in ExpansionMarkers order against every command-line word with an ordinal,
    /// case-sensitive match, and reports the first hit; null means no word would be rewritten.
    /// </summary>
    internal static string? Rewritten(McpClient client, McpClientPlatform platform, McpServerRegistration registration)
    {
        foreach (string marker in client.ExpansionMarkers(platform))
        {
            if (registration.CommandLine().FirstOrDefault(word => word.Contains(marker, StringComparison.Ordinal)) is { } present)
            {
                return $"{client.DisplayName} would rewrite {marker} in {present}, so it would not start what qualelia registers";
            }
        }

        return null;
    }

    /// <summary>
    /// Checks in this order: not found, then the detection's own Problem, then neither a program
    /// nor a path; null means reachable. A null detection also yields null, although the public
    /// callers reject null earlier.
    /// </summary>
    private static string? Unreachable(McpClient client, McpClientDetection detection)
    {
        return detection is null
            ? null
            : !detection.Found
                ? $"{client.DisplayName} is not installed on this machine"
                : detection.Problem ?? (detection.Program is null && detection.ConfigPath is null
                    ? $"qualelia cannot tell how to reach {client.DisplayName}"
                    : null);
    }

    /// <summary>
    /// A backup path is named only when the file exists and nothing sits at its backup path yet;
    /// otherwise Backup is null. Configuration is taken as non-null, which holds for detections
    /// from Detect, since only its configuration branch sets ConfigPath.
    /// </summary>
    private static McpConfigEdit Edit(McpClient client, string path, JsonObject? entry)
    {
        string backup = McpConfigFile.BackupPath(path);

        return new McpConfigEdit(path, client.Configuration!.ServersKey, entry) { Backup = File.Exists(path) && !File.Exists(backup) ? backup : null };
    }

    private const string _applications = "Applications";

    /// <summary>
    /// Any one sign is enough: an existing configuration folder, a launcher that
    /// McpClientProgram.Find locates, or, on macOS with LooksInInstallFolders set, the app in
    /// /Applications or in the home folder's Applications.
    /// </summary>
    private static bool IsInstalled(McpClient client, McpConfigLocation location, McpClientMachine machine)
    {
        if (location.Folders(machine).Any(Directory.Exists))
        {
            return true;
        }

        if (client.Launcher is { } command && McpClientProgram.Find(command, client, machine) is not null)
        {
            // The desktop client's terminal launcher, which is an add-on rather than the client.
            return true;
        }

        if (machine is { LooksInInstallFolders: true, Platform: McpClientPlatform.MacOS } && client.MacApp is { } app)
        {
            // An application the administrator put somewhere shared, and one installed for a single
            // account.
            return Directory.Exists(Path.Combine("/", _applications, app))
                || machine.Home is { } home && Directory.Exists(Path.Combine(home, _applications, app));
        }

        return false;
    }

    /// <summary>
    /// A Linked or AlreadyLinked outcome only reaches here when the read-back found another copy.
    /// Refusals with no listed case fall back to the result's own Reason.
    /// </summary>
    private static string LinkFailure(ICliLink link, CliLinkResult result) => result switch
    {
        { Outcome: CliLinkOutcome.Linked or CliLinkOutcome.AlreadyLinked } => "it does not start this copy afterwards",
        { Outcome: CliLinkOutcome.Cancelled } => "the system's dialog was dismissed",
        { Refusal: CliLinkRefusal.BackupExists } => $"{link.BackupPath} already exists, and qualelia never overwrites it",
        { Refusal: CliLinkRefusal.NotQualelia } => "it changed before qualelia linked it",
        { Refusal: CliLinkRefusal.Translocated } => "this copy runs from the disk image or from a temporary copy macOS made",
        { Refusal: CliLinkRefusal.UnsafeProgram } => "this copy's path holds a line break",
        _ => result.Reason ?? "the link was not made",
    };

    /// <summary>
    /// Splits on \n only, so Trim strips any trailing \r. Returns null when every line is blank,
    /// which lets the caller fall back to the other output stream.
    /// </summary>
    private static string? FirstLine(string text) =>
        text.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => line.Trim()).FirstOrDefault(line => line.Length > 0);
}
