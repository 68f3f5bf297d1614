/*
 * Serves agents for one vault session while it is unlocked. When the session opens, the host
 * builds the Core's SessionServer for that lifetime (approval gate over the channel it is given,
 * sealed agent rules, the vault's audit log, edits saved through the session, browser pairings),
 * binds it at the vault's endpoint and runs it, with the launch endpoint beside it; when the
 * session locks, both stop. Binding waits a moment for the name while the locked vault's knock
 * listener lets it go. What the window shows is read from here: where it serves, why not, the
 * audit log's failures, rules, pairings, clients and what it released.
 */
using Qualelia.Core;
using Qualelia.Core.Agents;
using Qualelia.Core.Approval;
using Qualelia.Core.Audit;
using Qualelia.Core.Editing;
using Qualelia.Core.Ipc;
using Qualelia.Core.Ownership;
using Qualelia.Core.Settings;

namespace Qualelia.App.Session;

/// <summary>The host that serves agents on a vault's endpoint while the vault is unlocked.</summary>
internal sealed class SessionHost : IDisposable
{
    /// <summary>How long binding waits for the endpoint name to come free, in tries of a tenth of a second.</summary>
    private const int BindTries = 30;

    private readonly AppVaultSession _session;
    private readonly string? _approverOverride;
    private readonly Func<IApprovalChannel> _approvals;
    private readonly Action _requestLock;
    private readonly bool _isMac;
    private readonly Action<Exception>? _unexpected;
    private readonly PromptTurns? _turns;
    private readonly Func<IReadOnlyList<AuditCheckpointKey>>? _otherKeys;
    private readonly OwnerPairings? _pairings;
    private readonly Lock _gate = new();
    private readonly List<ReleaseSeen> _released = [];
    private Serve? _serve;
    private bool _auditNews;
    private bool _disposed;

    internal SessionHost(AppVaultSession session, string? approverOverride, Func<IApprovalChannel> approvals, Action? requestLock, bool isMac,
        Action<Exception>? unexpected = null, PromptTurns? turns = null, Func<IReadOnlyList<AuditCheckpointKey>>? otherKeys = null, OwnerPairings? pairings = null)
    {
        ArgumentNullException.ThrowIfNull(session);
        ArgumentNullException.ThrowIfNull(approvals);
        _session = session;
        _approverOverride = approverOverride;
        _approvals = approvals;
        _requestLock = requestLock ?? (() => session.Lock(VaultLockReason.Requested));
        _isMac = isMac;
        _unexpected = unexpected;
        _turns = turns;
        _otherKeys = otherKeys;
        _pairings = pairings;
        _session.Opened += OnOpened;
        _session.Locked += OnLocked;
        if (_session.Lifetime is { } lifetime)
            _ = Task.Run(() => Start(lifetime));
    }

    /// <summary>What the host runs for one unlock.</summary>
    private sealed class Serve(SessionLifetime lifetime)
    {
        internal SessionLifetime Lifetime { get; } = lifetime;
        internal CancellationTokenSource Stop { get; } = new();
        internal SessionServer? Server { get; set; }
        internal string? Address { get; set; }
        internal LaunchEndpoint? Launch { get; set; }
        internal AuditLog? Audit { get; set; }
        internal SealedAgentRules? Rules { get; set; }
        internal IApprovalChannel? Channel { get; set; }
    }

    /// <summary>The lifetime served and the endpoint it is served at, while the server runs.</summary>
    internal (string LifetimeId, string Address)? Serving
    {
        get
        {
            using (_gate.EnterScope())
                return _serve is { Server: not null, Address: { } address } serve ? (serve.Lifetime.Id, address) : null;
        }
    }

    /// <summary>Why the vault is not served, when it failed.</summary>
    internal string? Failure { get; private set; }

    /// <summary>The lifetime the launch endpoint listens for, or null.</summary>
    internal string? Launching { get; private set; }

    /// <summary>Why the launch endpoint is not listening, when it failed.</summary>
    internal string? LaunchFailure { get; private set; }

    /// <summary>The audit log's failure now, cleared by the next line it takes.</summary>
    internal string? AuditFailure { get; private set; }

    /// <summary>The last failure the audit log had, kept after it recovers.</summary>
    internal string? LastAuditFailure { get; private set; }

    /// <summary>Whether the last failure was a line that could not be written, rather than a log that could not be opened.</summary>
    internal bool LastAuditFailureIsWrite { get; private set; }

    /// <summary>The authority answering now, while the server runs.</summary>
    internal SessionAuthority? Answering
    {
        get { using (_gate.EnterScope()) return _serve?.Server?.Authority; }
    }

    /// <summary>Raised when an agent's edit came out, from the editor behind the endpoint.</summary>
    internal event EventHandler<EditDone>? TerminalEdited;

    /// <summary>Raised when the browser pairings changed.</summary>
    internal event EventHandler? PairingsChanged
    {
        add { if (_pairings is not null) _pairings.Changed += value; }
        remove { if (_pairings is not null) _pairings.Changed -= value; }
    }

    /// <summary>What the gate waits on now.</summary>
    internal ApproverActivity Activity
    {
        get
        {
            if (Current()?.Server?.Gate is not { } gate)
                return ApproverActivity.None;
            return new ApproverActivity(gate.Waiting is { } waiting ? [waiting] : [])
            {
                WaitingRuns = gate.WaitingRun is { } run ? [run] : [],
                WaitingEnvs = gate.WaitingEnv is { } env ? [env] : [],
                WaitingEdits = gate.WaitingEdit is { } edit ? [edit] : [],
                WaitingSets = gate.WaitingSet is { } set ? [set] : [],
                WaitingSaves = gate.WaitingSave is { } save ? [save] : [],
                WaitingChanges = gate.WaitingChange is { } change ? [change] : [],
            };
        }
    }

    /// <summary>True while a question is up before the person.</summary>
    internal bool IsAsking => Activity is var activity && (activity.Waiting.Count + activity.WaitingRuns.Count + activity.WaitingEnvs.Count
        + activity.WaitingEdits.Count + activity.WaitingSets.Count + activity.WaitingSaves.Count + activity.WaitingChanges.Count) > 0;

    /// <summary>The clients attached now.</summary>
    internal IReadOnlyList<ConnectedClient> Clients =>
        Answering is { } authority ? [.. authority.Attached.Select(pair => new ConnectedClient(pair.Key, pair.Value.Client))] : [];

    /// <summary>What the server said it released or changed in this process, oldest first.</summary>
    internal IReadOnlyList<ReleaseSeen> Released
    {
        get { using (_gate.EnterScope()) return [.. _released]; }
    }

    /// <summary>An agent save as the session's write came out.</summary>
    internal static AgentSave Saved(WriteResult<bool> written) => written.Outcome switch
    {
        WriteOutcome.Saved => AgentSave.Saved,
        WriteOutcome.NothingToSave => AgentSave.Unchanged,
        WriteOutcome.Locked => new(AgentSaveOutcome.Locked, "the vault is locked"),
        WriteOutcome.ChangedOnDisk => new(AgentSaveOutcome.ChangedOnDisk, written.Reason ?? "another program changed the vault file"),
        _ => new(AgentSaveOutcome.Failed, written.Reason ?? "the vault could not be saved"),
    };

    /// <summary>Whether there is an audit failure the window has not told yet; claiming it clears it.</summary>
    internal bool ClaimAuditFailureNews()
    {
        using (_gate.EnterScope())
        {
            var news = _auditNews;
            _auditNews = false;
            return news;
        }
    }

    /// <summary>The vault's agent rules, and why a file was ignored or unreadable.</summary>
    internal bool TryRules([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out AgentRules? rules, out string? ignored)
    {
        rules = null;
        if (Current()?.Rules is not { } held)
        {
            ignored = "the vault is locked";
            return false;
        }
        if (!held.TryRead(out rules, out var problem))
        {
            ignored = problem;
            return false;
        }
        ignored = held.Ignored;
        return true;
    }

    /// <summary>The name an item id stands for in the open vault, or null.</summary>
    internal string? ItemShown(string? item) =>
        item is not null && new VaultCredentialSource(() => _session.Unlocked, _session.Clock).ItemNamed(item) is { } name
            ? ApprovalPrompt.Shown(name)
            : null;

    /// <summary>Changes an agent's rules, and records the change in the audit log.</summary>
    internal RulesChangeReply ChangeRules(string agent, Func<AgentRules, AgentRules> change)
    {
        if (Current() is not { Rules: { } rules } serve)
            return new RulesChangeReply(false, "the vault is locked");
        if (!rules.TryChange(change, out var problem))
            return new RulesChangeReply(false, problem);
        _ = new RequestRecorder(() => serve.Audit).Recorded(RequestRecords.AccessChange(AuditClient.Of("qualelia", CoreInfo.Version, null), string.Empty,
            AuditDecision.Granted, AuditMethod.RulesChanged, $"the person changed the rules of {agent} in qualelia", serve.Lifetime.Id, _session.Identity?.Key));
        return new RulesChangeReply(true, string.Empty);
    }

    internal IReadOnlyList<PairingRow> Pairings() => Current()?.Server?.Browsers?.List() ?? [];

    internal PairingRemoval RemovePairing(string id) =>
        Current()?.Server?.Browsers?.Remove(id) ?? new PairingRemoval(false, "the vault is locked");

    /// <summary>Brings the prompt up now forward.</summary>
    internal bool ShowPrompt() => Current()?.Channel is WindowApprovalChannel channel && channel.ShowPrompt();

    /// <summary>A launch pass for <paramref name="claim"/> and the endpoint to spend it at, while <paramref name="lifetimeId"/> is served.</summary>
    internal (string Pass, string Token)? IssueLaunch(LaunchClaim claim, string lifetimeId) =>
        Current() is { Launch: { } launch, Server.Launches: { } passes } serve && serve.Lifetime.Id == lifetimeId
            && passes.Issue(claim, lifetimeId) is { } pass
            ? (pass, launch.Name)
            : null;

    internal void WithdrawLaunch(string pass) => Current()?.Server?.Launches?.Withdraw(pass);

    /// <summary>Records a run the person started in the app; false when the log could not take it.</summary>
    internal bool RecordRun(EnvResolved set, string lifetimeId, bool pressed, bool opensTerminal)
    {
        if (Current() is not { } serve || serve.Lifetime.Id != lifetimeId)
            return false;
        return new RequestRecorder(() => serve.Audit).Recorded(RequestRecords.EnvRun(set.Project, set.Profile ?? string.Empty,
            pressed ? AuditMethod.Pressed : AuditMethod.Prompt, new EnvReply(set, string.Empty), lifetimeId, _session.Identity?.Key, true, opensTerminal));
    }

    private Serve? Current()
    {
        using (_gate.EnterScope())
            return _serve;
    }

    private void OnOpened(object? sender, EventArgs e)
    {
        if (_session.Lifetime is { } lifetime)
            _ = Task.Run(() => Start(lifetime));
    }

    private void OnLocked(object? sender, VaultLockReason e) => Stop();

    /// <summary>Builds, binds and runs the server for one unlock.</summary>
    private void Start(SessionLifetime lifetime)
    {
        if (_session.Identity is not { } vault)
            return;
        var serve = new Serve(lifetime);
        Serve? old;
        using (_gate.EnterScope())
        {
            if (_disposed || !lifetime.IsLive)
                return;
            old = _serve;
            _serve = serve;
            Failure = null;
        }
        Halt(old);
        try
        {
            var home = _session.Home;
            var audit = serve.Audit = new AuditLog(QualeliaHome.AuditPath(home, vault));
            audit.AppendFinished += failure => Audited(failure, true);
            if (!audit.CanOpen())
                Audited($"the audit log {audit.Path} cannot be opened", false);
            AgentSave Write(SessionLifetime at, Func<Vault, bool> edit) => Saved(_session.WriteFor(at, edit, changed => changed));
            serve.Rules = new SealedAgentRules(AgentRulesFile.For(home, vault), () => _session.UnlockedFor(lifetime), edit => Write(lifetime, edit), AgentRulesFile.Shared(home));
            serve.Channel = _approvals();
            var options = new SessionServerOptions
            {
                Vault = vault,
                Lifetime = lifetime,
                CurrentLifetime = () => _session.Lifetime,
                UnlockedFor = at => at is null ? null : _session.UnlockedFor(at),
                Channel = serve.Channel,
                Turns = _turns,
                Rules = serve.Rules,
                Audit = () => audit,
                AuditPath = audit.Path,
                KeepLogDays = () => LogRetention.KeptDays(home),
                LockNow = _requestLock,
                Narrate = Narrated,
                Clock = _session.Clock,
                WriteEdit = Write,
                BrowserPairings = _pairings,
                Edited = done => TerminalEdited?.Invoke(this, done),
                Unexpected = _unexpected,
            };
            if (_otherKeys is not null)
                options = options with { OtherCheckpointKeys = _otherKeys };
            var address = ApproverEndpoint.Resolve(_approverOverride, Environment.GetEnvironmentVariable(ApproverEndpoint.Variable), vault);
            if (ApproverEndpoint.SocketPathProblem(address) is { } problem)
                throw new IOException($"qualelia cannot listen at {address}: {problem}");
            var server = SessionServer.Build(options);
            try
            {
                if (!Bind(server, address, serve.Stop.Token))
                {
                    server.Dispose();
                    return;
                }
            }
            catch (IOException)
            {
                server.Dispose();
                throw;
            }
            using (_gate.EnterScope())
            {
                if (_serve != serve)
                {
                    server.Dispose();
                    return;
                }
                serve.Server = server;
                serve.Address = address;
            }
            Watch(server.RunAsync(serve.Stop.Token), serve, error => Failure = error);
            StartLaunch(serve, server);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or VaultException)
        {
            Failure = exception.Message;
        }
    }

    /// <summary>Binds the endpoint, waiting while the locked vault's knock listener still holds the name.</summary>
    private static bool Bind(SessionServer server, string address, CancellationToken stop)
    {
        for (var tries = 1; ; tries++)
        {
            try
            {
                server.Bind(address);
                return true;
            }
            catch (IOException) when (tries < BindTries && !stop.IsCancellationRequested)
            {
                Thread.Sleep(100);
            }
            if (stop.IsCancellationRequested)
                return false;
        }
    }

    /// <summary>The launch endpoint beside the vault's own, for the launches the person approves.</summary>
    private void StartLaunch(Serve serve, SessionServer server)
    {
        try
        {
            // A macOS temporary folder is too long for a socket path, so the name is a socket under /tmp there.
            var name = _isMac ? Path.Combine("/tmp", LaunchEndpoint.NewName()) : LaunchEndpoint.NewName();
            var launch = LaunchEndpoint.Listen(name, server.Authority);
            serve.Launch = launch;
            Launching = serve.Lifetime.Id;
            LaunchFailure = null;
            Watch(launch.RunAsync(serve.Stop.Token), serve, error => LaunchFailure = error);
        }
        catch (IOException exception)
        {
            LaunchFailure = exception.Message;
        }
    }

    /// <summary>Tells a fault that stopped a listener, unless it stopped because the vault locked.</summary>
    private void Watch(Task running, Serve serve, Action<string> failed) =>
        running.ContinueWith(task =>
        {
            if (task.Exception?.GetBaseException() is { } exception && !serve.Stop.IsCancellationRequested)
            {
                failed(exception.Message);
                _unexpected?.Invoke(exception);
            }
        }, TaskScheduler.Default);

    private void Audited(string? failure, bool write)
    {
        using (_gate.EnterScope())
        {
            AuditFailure = failure;
            if (failure is null)
                return;
            LastAuditFailure = failure;
            LastAuditFailureIsWrite = write;
            _auditNews = true;
        }
    }

    private void Narrated(string said)
    {
        using (_gate.EnterScope())
            _released.Add(new ReleaseSeen(said, _session.Clock.GetUtcNow()));
    }

    /// <summary>Stops serving the lifetime that locked.</summary>
    private void Stop()
    {
        Serve? old;
        using (_gate.EnterScope())
        {
            old = _serve;
            _serve = null;
            Launching = null;
        }
        Halt(old);
    }

    private static void Halt(Serve? serve)
    {
        if (serve is null)
            return;
        serve.Stop.Cancel();
        serve.Launch?.Dispose();
        serve.Server?.Dispose();
    }

    public void Dispose()
    {
        using (_gate.EnterScope())
        {
            if (_disposed)
                return;
            _disposed = true;
        }
        _session.Opened -= OnOpened;
        _session.Locked -= OnLocked;
        Stop();
    }
}
