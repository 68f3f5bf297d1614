/*
 * Turns each AI tool's qualelia registration into one health finding. ReadAll keeps the tools that
 * have an entry or look installed and passes each one to Read. Read stops at the first problem it
 * meets, checking in this order: whether the entry is present, then static checks on the command,
 * then (only when a runner is given) starting the command with --version and with `mcp --help`,
 * and last whether the named vaults exist.
 */
using Qualelia.Core.Clients;
using Qualelia.Core.Processes;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Health;

/// <summary>How one AI tool's registration of qualelia looks.</summary>
public sealed record ToolReading(McpClient Tool, McpEntryReading Reading, string? Version, HealthFinding Finding)
{
    /// <summary>
    /// Name of a program qualelia no longer ships; it is matched only to give a clearer message.
    /// </summary>
    private const string Retired = "qualelia-mcp";

    /// <summary>Read every AI tool that is installed or has an entry.</summary>
    public static IReadOnlyList<ToolReading> ReadAll(HealthScope scope, IProcessRunner? runner)
    {
        ArgumentNullException.ThrowIfNull(scope);
        // Caches --version results by canonical path, so tools that register the same program
        // start it only once per ReadAll call.
        var versions = new Dictionary<string, ProcessResult>(StringComparer.FromComparison(PathIdentity.Comparison));
        var readings = new List<ToolReading>();
        foreach (McpClient tool in McpClientCatalog.For(scope.Machine.Platform))
        {
            McpEntryReading reading = McpClientConfig.Read(tool, scope.Machine);
            // Skips a tool only when it has no entry and does not look installed; an Unknown entry
            // counts only when its config path is known.
            if (reading.Presence == McpEntryPresence.Present
                || reading is { Presence: McpEntryPresence.Unknown, Path: not null }
                || McpClientSetup.LooksInstalled(tool, scope.Machine))
            {
                readings.Add(Read(tool, reading, scope, runner, versions));
            }
        }
        return readings;
    }

    private static ToolReading Read(McpClient tool, McpEntryReading reading, HealthScope scope, IProcessRunner? runner, Dictionary<string, ProcessResult> versions)
    {
        string setup = "run `qualelia setup --client " + tool.Id + "`";
        if (reading.Presence == McpEntryPresence.Unknown)
            return Found(HealthStatus.Note, "qualelia cannot tell whether it is connected: " + reading.Reason, reading.Path, null);
        if (reading.Presence == McpEntryPresence.Absent)
            return Found(HealthStatus.Note, "installed but not connected", null, setup);
        if (reading.Launch is not { } launch)
            return Found(HealthStatus.Note, "qualelia is registered, but qualelia cannot read what it starts", reading.Path, setup);

        string command = launch.Command;
        IReadOnlyList<string> arguments = launch.Arguments;
        // These static checks run before any process is started.
        if (Unstartable(command, arguments, scope.Machine.Platform, setup) is { } problem)
            return Found(HealthStatus.Fix, problem.Says, command, problem.Fix);

        // The running copy uses its built-in version, so it needs no --version probe.
        string? version = scope.IsThisCopy(command) ? CoreInfo.Version : null;
        if (runner is not null)
        {
            if (version is null)
            {
                string key = PathIdentity.Canonical(command);
                if (!versions.TryGetValue(key, out var probe))
                    versions[key] = probe = HealthCheck.Start(runner, command, ["--version"]);
                if (!probe.Succeeded)
                    return Found(HealthStatus.Fix, HealthCheck.Failed("could not be started", probe), command, setup);
                version = HealthCheck.FirstLine(probe.StandardOutput) ?? string.Empty;
            }
            // Skip(1) drops the leading mcp that Unstartable required, so registered
            // ["mcp","--vault","a.kdbx"] runs ["mcp","--help","--vault","a.kdbx"] and the program
            // checks the registered options too.
            var help = HealthCheck.Start(runner, command, ["mcp", "--help", .. arguments.Skip(1)]);
            if (!help.Succeeded)
            {
                // When ToolFound is false, the failure is reported as a start failure rather than
                // a refusal.
                string refusal = help.ToolFound ? HealthCheck.Failed("refuses its arguments", help) : "could not be started";
                // Found always leaves Version null, so the probed version is added back here and
                // below.
                return Found(HealthStatus.Fix, refusal, command, setup) with { Version = version };
            }
        }

        // Reports the first vault path in the registered arguments that is not an existing file.
        string? missing = McpVaultReach.Of(arguments, null).VaultPaths.FirstOrDefault(vault => !File.Exists(vault));
        if (missing is not null)
            return Found(HealthStatus.Fix, "names a vault that is not there", missing, setup) with { Version = version };

        // The version appears only when it parses as a semantic version, so an empty first
        // --version line or an unparseable one is left out of the summary.
        string summary = SemanticVersion.TryParse(version, out _)
            ? "starts qualelia " + version + " from a place upgrades keep"
            : "starts qualelia from a place upgrades keep";
        return Found(HealthStatus.Ok, summary, command, null) with { Version = version };

        ToolReading Found(HealthStatus status, string says, string? where, string? fix) =>
            new(tool, reading, null, new HealthFinding(HealthArea.Tool, tool.Id, status, says) { Where = where, Fix = fix });
    }

    /// <summary>
    /// Returns the first problem found, together with its fix, or null when the command passes
    /// every check; a relative or missing path is reported before the disk-image, AppImage and name
    /// checks run.
    /// </summary>
    private static (string Says, string Fix)? Unstartable(string command, IReadOnlyList<string> arguments, McpClientPlatform platform, string setup)
    {
        string name = Path.GetFileName(command);
        StringComparison comparison = platform == McpClientPlatform.Windows ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        if (!Path.IsPathFullyQualified(command))
            return ("starts a command that is not a full path", setup);
        if (!File.Exists(command))
            return ("starts a program that is not there", setup);
        if (McpServerLocator.IsTransient(PathIdentity.Canonical(command), platform))
            return ("starts qualelia from a disk image, gone once it is ejected", "move qualelia to Applications, then " + setup);
        // On Linux, a path inside an AppImage mount (/.mount_) or to the .AppImage file itself
        // counts as something an upgrade replaces.
        if (platform == McpClientPlatform.Linux
            && (command.Contains("/.mount_", StringComparison.Ordinal) || command.EndsWith(".AppImage", StringComparison.OrdinalIgnoreCase)))
            return ("starts qualelia inside an AppImage, which an upgrade replaces", setup + ", which registers ~/.local/bin/qualelia");
        if (!Named(name, "qualelia", comparison))
            return (Named(name, Retired, comparison) ? "starts qualelia-mcp, which qualelia no longer ships" : "starts " + name + ", which is not qualelia", setup);
        // Arguments must start with mcp, and a second argument of serve, setup or policy is
        // rejected: ["mcp"] and ["mcp","--vault","x"] pass, but ["mcp","serve"] does not.
        if (arguments is not ["mcp", ..] || arguments is [_, "serve" or "setup" or "policy", ..])
            return ("starts qualelia, but not `qualelia mcp`", setup);
        // Catches a link whose target program no longer exists, even though the link file itself
        // is still there.
        if (HealthCheck.LinkTarget(command, platform) is { } target && !File.Exists(target.Program))
            return (command + " names " + target.Program + ", which is gone", "start the qualelia app you kept; it re-points ~/.local/bin/qualelia");
        return null;
    }

    /// <summary>
    /// Accepts the bare name or the name plus .exe, so qualelia.exe counts on every platform, and
    /// case is ignored only on Windows.
    /// </summary>
    private static bool Named(string name, string program, StringComparison comparison) =>
        string.Equals(name, program, comparison) || string.Equals(name, program + ".exe", comparison);
}
