/*
 * Runs a read-only health check that gathers readings about the vault, its holder, installed AI
 * tools, PATH, settings and account, and turns them into findings in a fixed order. RunAsync
 * starts asking the vault's holder, takes the other readings while that query is pending, and then
 * awaits it. Versions ranks every version it was told against this build through Order. Each
 * mismatch becomes its own Fix finding; when nothing mismatches, one Ok line names everywhere that
 * agreed. OwnerReading.AskAsync connects to the holder's pipe within short waits and maps the
 * reply to an OwnerAnswer and a finding. Its Holding and Restart phrases are shared with Versions.
 */
using System.Text;
using Qualelia.Core.Audit;
using Qualelia.Core.Clients;
using Qualelia.Core.Ipc;
using Qualelia.Core.Linking;
using Qualelia.Core.Ownership;
using Qualelia.Core.Processes;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Health;

/// <summary>
/// The readings <c>qualelia check</c> looks at, and what is a problem. qualelia shows
/// them; it never changes one of them.
/// </summary>
public static class HealthCheck
{
    /// <summary>
    /// Everything <c>qualelia check</c> reads. The process holding the vault is asked
    /// while the other readings are taken. The functions below are the readings behind
    /// it, each testable on its own.
    /// </summary>
    public static async Task<IReadOnlyList<HealthFinding>> RunAsync(
        HealthScope scope, IProcessRunner runner, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(scope);
        ArgumentNullException.ThrowIfNull(runner);

        // The vault is read first because the owner query needs its path.
        VaultReading vault = VaultReading.Read(scope);
        // The task is started, not awaited, so the connect and answer waits overlap the
        // synchronous readings below; it is awaited only once they are all taken.
        Task<OwnerReading> asking = OwnerReading.AskAsync(scope, vault.Path, cancellationToken);
        HealthFinding argon2 = Argon2Reading.Read();
        IReadOnlyList<ToolReading> tools = ToolReading.ReadAll(scope, runner);
        PathReading path = PathReading.Read(scope, runner);
        IReadOnlyList<SettingsReading> settings = SettingsReading.ReadAll(scope.Home);
        OwnerReading owner = await asking.ConfigureAwait(false);

        // Version findings always lead the list, before Argon2 and the vault findings. The owner,
        // tool and PATH findings that follow are separate from the version findings drawn from
        // those same readings.
        List<HealthFinding> findings = [.. Versions(CoreInfo.Version, owner, tools, path), argon2, .. vault.Findings];
        // An empty tool list gives Versions nothing to rank, so the absence is reported here as a
        // note instead.
        if (tools.Count == 0)
        {
            findings.Add(new HealthFinding(HealthArea.Tool, "AI tools", HealthStatus.Note,
                "no AI tool qualelia connects is installed here"));
        }

        findings.AddRange(tools.Select(static tool => tool.Finding));
        findings.Add(owner.Finding);
        findings.AddRange(SettingsReading.Findings(settings));
        findings.Add(AccountReading.Read(scope.Home));
        findings.Add(path.Finding);
        return findings;
    }

    /// <summary>
    /// Whether the process holding the vault answered with a different version, or one
    /// qualelia cannot read. False where there is no owner that answered.
    /// </summary>
    public static bool OwnerVersionDiffers(string here, OwnerReading owner)
    {
        ArgumentNullException.ThrowIfNull(owner);
        // Only an owner that answered Locked or Unlocked has a version to rank. Order returns null
        // for a missing or unreadable owner version, and null is not 0, so that case counts as
        // differing. If this build's own version cannot be parsed, the result is false.
        return owner.Answer is OwnerAnswer.Locked or OwnerAnswer.Unlocked
            && SemanticVersion.TryParse(here, out SemanticVersion mine)
            && Order(owner.Version, mine) != 0;
    }

    /// <summary>
    /// Every reading that ranks two versions against each other: the holder, the tools,
    /// and the copy a terminal reaches, each against this qualelia on one scale, one
    /// line of navigation where several disagree.
    /// </summary>
    internal static List<HealthFinding> Versions(
        string here, OwnerReading owner, IReadOnlyList<ToolReading> tools, PathReading path)
    {
        // Without a readable version for this build nothing can be ranked, so the result is a
        // single Ok line such as "x here" and no mismatch is reported.
        if (!SemanticVersion.TryParse(here, out SemanticVersion mine))
        {
            return [VersionFinding(HealthStatus.Ok, $"{here} here", null)];
        }

        // sayings collects each place that agrees with this build, starting with this copy; it is
        // only used when no mismatch is found.
        List<string> sayings = [$"{here} here"];
        List<HealthFinding> findings = [];

        // Other owner answers, such as no vault, nothing listening or no answer, are already
        // reported by the owner finding and carry no version.
        if (owner.Answer is OwnerAnswer.Locked or OwnerAnswer.Unlocked)
        {
            string holding = OwnerReading.Holding(owner.Kind);
            string restart = OwnerReading.Restart(owner.Kind);
            // Order yields 1, 0, -1 or null. A null matches none of the relational patterns and
            // falls to default. Example: holder 1.4.0 against this 1.3.0 gives 1, so this copy is
            // the older one and should be updated.
            switch (Order(owner.Version, mine))
            {
                case > 0:
                    findings.Add(VersionFinding(HealthStatus.Fix,
                        $"{holding} is {owner.Version}, this is {here}",
                        "update this qualelia, or run the one the app installed"));
                    break;
                case 0:
                    sayings.Add(owner.Kind switch
                    {
                        OwnerKind.DesktopApp => "in the qualelia app",
                        OwnerKind.TerminalAgent => "in qualelia approve",
                        _ => "in the qualelia process holding the vault",
                    });
                    break;
                // The holder is older than this copy, so the advice is to restart it in the way
                // its kind allows.
                case < 0:
                    findings.Add(VersionFinding(HealthStatus.Fix,
                        $"{holding} is {owner.Version}, this is {here}", restart));
                    break;
                // Order is null here, either because the holder gave no version or because it gave
                // one that does not parse; the message tells these two cases apart.
                default:
                    findings.Add(VersionFinding(HealthStatus.Fix,
                        owner.Version is null
                            ? $"{holding} is older than this qualelia"
                            : $"{holding} gives a version qualelia cannot read",
                        restart));
                    break;
            }
        }

        // Counts the tools whose version matches. Tools with no recorded version are filtered out
        // below, so they neither agree nor mismatch.
        int current = 0;
        foreach (ToolReading reading in tools.Where(static reading => reading.Version is not null))
        {
            string tool = reading.Tool.DisplayName;
            // The advice names the tool's Id so that setup rewrites the entry for that tool alone.
            string advice = $"run `qualelia setup --client {reading.Tool.Id}` from the qualelia you keep";
            switch (Order(reading.Version, mine))
            {
                case > 0:
                    findings.Add(VersionFinding(HealthStatus.Fix,
                        $"{tool} starts qualelia {reading.Version}, this is {here}",
                        "update this qualelia, or run the one the app installed"));
                    break;
                case 0:
                    current++;
                    break;
                case < 0:
                    findings.Add(VersionFinding(HealthStatus.Fix,
                        $"{tool} starts qualelia {reading.Version}, this is {here}", advice));
                    break;
                default:
                    // A version qualelia cannot make sense of either way: the setup line
                    // has to be run again from the qualelia that is kept.
                    findings.Add(VersionFinding(HealthStatus.Fix,
                        $"{tool} starts a qualelia whose version qualelia cannot read", advice));
                    break;
            }
        }

        // A single phrase stands for every matching tool, however many there are.
        if (current > 0)
        {
            sayings.Add("in each AI tool");
        }

        // The copy on PATH is only ranked when it is a different copy from this one, was found and
        // reported a version. The found location is attached to each mismatch through Where.
        if (path is not null && !path.ThisCopy && path.Found is { } found && path.Version is { } runs)
        {
            switch (Order(runs, mine))
            {
                case > 0:
                    findings.Add(VersionFinding(HealthStatus.Fix,
                        $"a terminal runs qualelia {runs}, this is {here}",
                        "update this qualelia, or run the one the app installed") with { Where = found });
                    break;
                case 0:
                    sayings.Add("on PATH");
                    break;
                case < 0:
                    findings.Add(VersionFinding(HealthStatus.Fix,
                        $"a terminal runs qualelia {runs}, this is {here}",
                        "a terminal runs that one: update or remove it") with { Where = found });
                    break;
                default:
                    findings.Add(VersionFinding(HealthStatus.Fix,
                        "a terminal runs a qualelia whose version qualelia cannot read",
                        "a terminal runs that one: update or remove it") with { Where = found });
                    break;
            }
        }

        // Any mismatch suppresses the Ok line completely. Otherwise Joined builds it, for example
        // "1.3.0 here, in the qualelia app and on PATH".
        return findings.Count > 0 ? findings : [VersionFinding(HealthStatus.Ok, Joined(sayings), null)];
    }

    /// <summary>
    /// UTF-8 without a byte order mark, used as the standard input encoding for probes.
    /// </summary>
    private static readonly UTF8Encoding _utf8 = new(false);
    /// <summary>
    /// Throws on invalid bytes instead of substituting them, so a non-UTF-8 file fails with
    /// DecoderFallbackException, which LinkTarget catches.
    /// </summary>
    private static readonly UTF8Encoding _strict = new(false, true);

    /// <summary>
    /// What a reading says against this qualelia, with the advice that goes with a
    /// mismatch and none that goes with an agreement.
    /// </summary>
    internal static HealthFinding VersionFinding(HealthStatus status, string says, string? fix)
        => new(HealthArea.Versions, "versions", status, says) { Fix = fix };

    /// <summary>
    /// The answer of one fixed program run, a probe of an installed qualelia is exactly
    /// that and a second way of running a program would be a second timeout to keep.
    /// </summary>
    internal static ProcessResult Start(IProcessRunner runner, string program, IReadOnlyList<string> arguments)
        => runner.Run(program, arguments, standardInput: null, standardInputEncoding: _utf8,
            timeout: McpClientSetup.ProbeTimeout);

    /// <summary>
    /// The first line of what a program said, where it said anything at all.
    /// </summary>
    internal static string? FirstLine(string text)
        => text.Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(static line => line.Trim()).FirstOrDefault(line => line.Length > 0);

    /// <summary>
    /// What is worth saying when a probe failed: what the program said for itself, its
    /// own words rather than a summary of them, and the reason when it said nothing.
    /// </summary>
    internal static string Failed(string says, ProcessResult result)
        => FirstLine(result.StandardError) is { } error ? says + ": " + error
            : FirstLine(result.StandardOutput) is { } output ? says + ": " + output
            : says;

    /// <summary>
    /// The qualelia a folder on PATH runs where the client reached qualelia another way,
    /// because what is installed differs there from what genuinely runs.
    /// </summary>
    internal static CliTarget? LinkTarget(string path, McpClientPlatform platform)
    {
        // Link scripts are only looked for on Linux; on every other platform there is no target.
        if (platform != McpClientPlatform.Linux)
        {
            return null;
        }

        try
        {
            // The file is read whole, off a PATH directory its holder is allowed to write,
            // so the read is bounded. A link longer than this could not have been made by
            // qualelia, and an unreadable one says nothing.
            const int MaximumSize = 4096;
            FileInfo file = new(path);
            // The size is checked before anything is read. A missing, oversized or unparsable file
            // gives null.
            return file.Exists && file.Length <= MaximumSize
                && CliLinkScript.TryRead(_strict.GetString(File.ReadAllBytes(path)), out CliTarget target, out _)
                ? target : null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or DecoderFallbackException)
        {
            // A file that cannot be read or decoded is treated as having no link target, so the
            // caller sees no target rather than an exception.
            return null;
        }
    }

    /// <summary>
    /// Several things as their names in one breath, the last two joined with "and",
    /// the others with commas.
    /// </summary>
    internal static string Joined(IReadOnlyList<string> parts) => parts.Count != 1
        ? string.Join(", ", parts.Take(parts.Count - 1)) + " and " + parts[^1] : parts[0];

    /// <summary>
    /// Returns the sign of the other version compared with this one, or null when the other is null
    /// or does not parse. For example, "2.0.0" against 1.3.0 gives 1 and "1.3.0" against 1.3.0
    /// gives 0.
    /// </summary>
    private static int? Order(string? version, SemanticVersion mine)
        => SemanticVersion.TryParse(version, out SemanticVersion other) ? Math.Sign(other.CompareTo(mine)) : null;
}

/// <summary>
/// What qualelia learned from the process holding the vault.
/// </summary>
/// <param name="Answer">What the process holding the vault answered about the vault.</param>
/// <param name="Kind">Which kind of qualelia holds it, where anything was recorded about it.</param>
/// <param name="Version">What that process says it is, where it was asked and it answered.</param>
/// <param name="Finding">The reading itself.</param>
public sealed record OwnerReading(
    OwnerAnswer Answer, OwnerKind? Kind, string? Version, HealthFinding Finding)
{
    /// <summary>
    /// Every owner finding shares this subject under HealthArea.Owner.
    /// </summary>
    private const string _subject = "owner";
    /// <summary>
    /// Limits how long the connection attempt may take, so an absent holder cannot stall the check.
    /// </summary>
    private static readonly TimeSpan _connectWait = TimeSpan.FromMilliseconds(500);
    /// <summary>
    /// Limits the wait for the attach reply separately from the connect wait.
    /// </summary>
    private static readonly TimeSpan _answerWait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Asks whoever holds the vault: where a vault exists, where something records who
    /// that is, and where that process answers its socket, which is what it is for.
    /// </summary>
    public static async Task<OwnerReading> AskAsync(
        HealthScope scope, string? vault, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(scope);

        // With no vault there is nothing to ask, so no pipe is touched and only a note is
        // returned.
        if (vault is null)
        {
            return new OwnerReading(OwnerAnswer.NoVault, null, null,
                Said(HealthStatus.Note, "no vault to ask about", null));
        }

        string directory = QualeliaHome.Resolve(scope.Home);
        // The recorded kind only chooses the wording of messages; it is passed through to every
        // outcome, including failures.
        OwnerKind? kind = VaultClaim.HolderOf(directory, vault)?.Kind;
        string? given = scope.Environment("QUALELIA_APPROVER");
        // This advice is shared by the invalid-pipe case and the case where another vault
        // answered.
        string elsewhere = "unset QUALELIA_APPROVER, or point it at the process holding " + vault;
        // A pipe name qualelia would not accept is reported before anything is connected to.
        if (!string.IsNullOrEmpty(given) && !ApproverEndpoint.IsValidName(given, out string rejected))
        {
            // An invalid QUALELIA_APPROVER stops the query here, and the rejection reason is
            // included in the finding.
            return Outcome(OwnerAnswer.InvalidPipe, null,
                HealthStatus.Fix, "QUALELIA_APPROVER is not a pipe name qualelia accepts: " + rejected,
                elsewhere, kind);
        }

        // The pipe name is resolved from QUALELIA_APPROVER and the identity of this home and
        // vault.
        string pipe = ApproverEndpoint.Resolve(null, given, VaultIdentity.Of(directory, vault));
        ApproverClient? client = await ApproverClient.TryConnectAsync(pipe, _connectWait, cancellationToken)
            .ConfigureAwait(false);
        try
        {
            if (client is null)
            {
                // Nothing listening is not the same thing as nothing there: a socket path
                // qualelia cannot use says why it could not be reached.
                string? refused = ApproverEndpoint.SocketPathProblem(pipe);
                // Only a socket path that ApproverEndpoint.SocketPathProblem names as a problem is
                // reported as a Fix. Otherwise the code falls through to the ordinary
                // nothing-listening note below.
                if (refused is not null)
                {
                    // A failed connect may have been caused by cancellation, so a cancelled check
                    // throws here rather than being reported as nothing listening.
                    cancellationToken.ThrowIfCancellationRequested();
                    return Outcome(OwnerAnswer.NothingListening, null,
                        HealthStatus.Fix, "qualelia can't reach the process holding the vault: " + refused, null, kind);
                }
            }
            if (client is null)
            {
                // The same cancellation check as above, applied before the plain nothing-listening
                // note.
                cancellationToken.ThrowIfCancellationRequested();
                return Outcome(OwnerAnswer.NothingListening, null, HealthStatus.Note,
                    "nothing holds the vault unlocked; agents are refused", "unlock it in the qualelia app, or run `qualelia approve`", kind);
            }
            using CancellationTokenSource bounded = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The linked source caps the reply at _answerWait and still follows the caller's
            // cancellation.
            bounded.CancelAfter(_answerWait);
            var reply = await client.AttachAsync(new AttachRequest(vault), bounded.Token).ConfigureAwait(false);
            // A caller cancellation that arrived during the attach is raised here rather than
            // being turned into a reading.
            cancellationToken.ThrowIfCancellationRequested();
            // A null reply, or a refusal other than VaultLocked or NoSession, is reported as
            // NoAnswer with no version. Only Unlocked, Locked and OtherVault outcomes keep the
            // version the holder reported.
            return reply is null ? Outcome(OwnerAnswer.NoAnswer, null, HealthStatus.Fix,
                    Holding(kind) + " did not answer; it may be older than this qualelia", Restart(kind), kind)
                : reply.Attached
                    ? Outcome(OwnerAnswer.Unlocked, reply.OwnerVersion, HealthStatus.Ok,
                        Holder(kind) + " holds the vault and answers", null, kind)
                    : reply.Refusal switch
                    {
                        AuditMethod.VaultLocked => Outcome(OwnerAnswer.Locked, reply.OwnerVersion, HealthStatus.Note,
                            Holder(kind) + " holds the vault locked; agents are refused", "unlock it in the qualelia app", kind),
                        AuditMethod.NoSession => Outcome(OwnerAnswer.OtherVault, reply.OwnerVersion, HealthStatus.Fix,
                            "the qualelia process that answered holds a different vault", elsewhere, kind),
                        _ => Outcome(OwnerAnswer.NoAnswer, null, HealthStatus.Fix,
                            Holding(kind) + " did not answer; it may be older than this qualelia", Restart(kind), kind),
                    };
        }
        finally
        {
            // The client is disposed on every path, including the early returns and any exception
            // thrown by the cancellation checks.
            if (client is not null)
            {
                await client.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// What the process holding the vault is called in a sentence, by its kind.
    /// </summary>
    internal static string Holding(OwnerKind? kind) => kind switch
    {
        OwnerKind.DesktopApp => "the qualelia app holding the vault",
        OwnerKind.TerminalAgent => "qualelia approve holding the vault",
        _ => "the qualelia process holding the vault",
    };

    /// <summary>
    /// What to do about a process of a kind that is not answering: the one instruction
    /// that reaches it, with its name in it so the instruction and what it answers to
    /// match.
    /// </summary>
    internal static string Restart(OwnerKind? kind) => kind switch
    {
        OwnerKind.DesktopApp => "quit the qualelia app and open it again",
        OwnerKind.TerminalAgent => "stop qualelia approve and start it again",
        _ => "quit the qualelia app or stop `qualelia approve`, and start it again",
    };

    /// <summary>
    /// What a process of a kind is called; where nothing recorded what it is, it is
    /// simply a qualelia process.
    /// </summary>
    public static string Holder(OwnerKind? kind) => kind switch
    {
        OwnerKind.DesktopApp => "the qualelia app",
        OwnerKind.TerminalAgent => "qualelia approve",
        _ => "a qualelia process",
    };

    /// <summary>
    /// Builds every outcome, agreeing ones included, pairing the answer, kind and version with the
    /// finding that describes them.
    /// </summary>
    private static OwnerReading Outcome(
        OwnerAnswer answer, string? version, HealthStatus status, string says, string? fix, OwnerKind? kind)
        => new(answer, kind, version, Said(status, says, fix));

    /// <summary>
    /// Attaches the fix advice only where one is given; a null fix means there is no advice for
    /// that finding.
    /// </summary>
    private static HealthFinding Said(HealthStatus status, string says, string? fix)
        => new(HealthArea.Owner, _subject, status, says) { Fix = fix };
}
