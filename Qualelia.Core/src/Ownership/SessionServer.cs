/*
 * Assembles, binds and runs the server that answers agents for one vault session. Build turns the
 * options into one approval gate, audit checkpoints, a credential handler and, when WriteEdit is
 * set, edit, save, item-change and browser services. It wires all of these into a
 * SessionAuthority, drops retired fill names and starts log compaction. The caller then runs Bind
 * to create the pipe listener, RunAsync to serve, and Dispose to tear down. Listen combines Build
 * and Bind.
 */
using Qualelia.Core.Approval;
using Qualelia.Core.Audit;
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Ownership;

/// <summary>
///     The server behind the vault's endpoint: opens it bound to the vault's identity, holds what the authority
///     asks of, and owns the listener and everything it listens with.
/// </summary>
public sealed class SessionServer : IDisposable
{
    /// <summary>Recorded in the audit log when the rules drop the fill names they no longer keep.</summary>
    internal const string DroppedFillsReason =
        "qualelia removed the sites where a browser filled a login, which it no longer keeps; nothing any agent gets changed";

    /// <summary>
    /// Created before every other service and shared by all of them. It is disposed last in
    /// Dispose, and also in Build's failure path.
    /// </summary>
    private readonly ApprovalGate _gate;
    private readonly AuditCheckpoints _checkpoints;
    private readonly AuditCompactions _compactions;

    /// <summary>
    /// Null until Bind runs. Bind refuses to create a second listener, and RunAsync refuses to run
    /// with none.
    /// </summary>
    private ApproverListener? _listener;

    /// <summary>
    /// Set on the first Dispose, so later calls return at once and Bind throws
    /// ObjectDisposedException.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Private, so an instance only comes from Build, which passes in compactions that have already
    /// started.
    /// </summary>
    private SessionServer(
        SessionAuthority authority,
        ApprovalGate gate,
        AuditCheckpoints checkpoints,
        AuditCompactions compactions)
    {
        Authority = authority;
        _gate = gate;
        _checkpoints = checkpoints;
        _compactions = compactions;
    }

    /// <summary>The server's whole behaviour without the endpoint.</summary>
    public SessionAuthority Authority { get; }

    /// <summary>The browsers paired with the open vault; null where no pairing store rides along.</summary>
    public SessionBrowsers? Browsers { get; private init; }

    /// <summary>The gate every request asks through, for the front end to show what waits on it.</summary>
    internal ApprovalGate Gate => _gate;

    /// <summary>The launch passes of this session, which the front end mints when the person approves a launch.</summary>
    internal LaunchPasses? Launches { get; private init; }

    public static SessionServer Build(SessionServerOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);

        var lifetime = options.Lifetime;
        // Owned by the session lifetime rather than the server, so the lifetime disposes these
        // passes. Only the environments service receives them.
        var passes = lifetime.Own(new LaunchPasses(options.Clock));
        var gate = new ApprovalGate(options.Channel, options.Clock, options.Limits, options.Turns);
        // Checkpoints, the credential source, the name lister and compactions get closures over
        // the build-time lifetime. The editor, saver, changer, browsers and environments receive
        // UnlockedFor itself.
        var checkpoints = new AuditCheckpoints(
            options.Audit, () => options.UnlockedFor(lifetime), options.Vault, lifetime.Id);

        try
        {
            // Each lookup calls UnlockedFor at the moment of the read. A vault locked since build
            // therefore yields null instead of a stale reference.
            var credentials = new ApproverHandler(
                new VaultCredentialSource(() => options.UnlockedFor(lifetime), options.Clock),
                new VaultEntryNameLister(() => options.UnlockedFor(lifetime)),
                gate,
                options.Rules,
                options.Narrate);

            // Each conditional binds its own pattern variable, hence write through write3. Without
            // WriteEdit, the authority receives null for all three services.
            var editor = options.WriteEdit is { } write
                ? new SessionEditor(gate, options.UnlockedFor, write, options.Clock, options.Narrate, options.Edited)
                : null;
            var saver = options.WriteEdit is { } write2
                ? new SessionSaver(gate, options.UnlockedFor, write2, options.Clock, options.Narrate)
                : null;
            var changer = options.WriteEdit is { } write3
                ? new SessionItemChanger(gate, options.UnlockedFor, write3, options.Clock, options.Narrate)
                : null;

            // Needs both a pairing store and WriteEdit. Missing either leaves Browsers null and
            // subscribes no Removed handler.
            var browsers = options.BrowserPairings is { } pairings && options.WriteEdit is { } write4
                ? new SessionBrowsers(
                    options.Vault, lifetime, gate, options.UnlockedFor, write4,
                    checkpoints.Watched, pairings, options.Clock, options.Narrate)
                : null;

            var authority = new SessionAuthority(
                options.Vault,
                options.CurrentLifetime,
                credentials,
                checkpoints.Watched,
                new SessionEnvironments(gate, options.UnlockedFor, options.Clock, options.Narrate, passes),
                options.LockNow,
                options.Clock,
                editor,
                browsers,
                saver,
                changer)
            {
                Unexpected = options.Unexpected
            };

            if (browsers is not null)
            {
                // Subscribed only after the authority exists, because the handler unbinds the
                // removed pairing's session through it.
                browsers.Removed += (_, pairing) => authority.Unbind(pairing);
            }

            // Runs once per build, before compaction starts and before any listener can exist.
            DropRetiredFills(options, checkpoints.Watched, lifetime.Id);

            var compactions = new AuditCompactions(
                options.AuditPath,
                () => options.UnlockedFor(lifetime),
                options.Vault,
                lifetime.Id,
                options.KeepLogDays,
                options.Clock,
                options.OtherCheckpointKeys);
            compactions.Start();

            return new SessionServer(authority, gate, checkpoints, compactions) { Browsers = browsers, Launches = passes };
        }
        catch
        {
            // Every build step failing after the gate exists would otherwise leak its gate lifetime: the constructor is
            // not running yet, so no caller can dispose what never arrived.
            gate.Dispose();
            // Rethrows the original exception after releasing the gate.
            throw;
        }
    }

    /// <summary>
    ///     Drops the fill names the rules no longer keep and records the change in the audit log.
    /// </summary>
    private static void DropRetiredFills(SessionServerOptions options, Func<AuditLog> audit, string session)
    {
        // The recorder writes through the same audit factory the checkpoints watch.
        var recorder = new RequestRecorder(audit);
        // Opens is passed as a delegate, so the rules read it only if they use it. When nothing
        // was dropped, nothing is recorded.
        if (!options.Rules.TryDropRetiredFills(() => recorder.Opens, out _))
        {
            return;
        }

        // Records a granted, rules-changed access change attributed to qualelia at
        // CoreInfo.Version, tagged with the session id and the vault key.
        recorder.Recorded(RequestRecords.AccessChange(
            AuditClient.Of("qualelia", CoreInfo.Version, null),
            string.Empty,
            AuditDecision.Granted,
            AuditMethod.RulesChanged,
            DroppedFillsReason,
            session,
            options.Vault.Key));
    }

    /// <summary>Builds the server and binds a listener at <paramref name="pipeName" />; the caller still runs
    /// <see cref="RunAsync" />.</summary>
    public static SessionServer Listen(string pipeName, SessionServerOptions options)
    {
        // Checked before Build, so a null name fails without building anything.
        ArgumentNullException.ThrowIfNull(pipeName);
        var server = Build(options);
        try
        {
            server.Bind(pipeName);
            // Clearing server after a successful bind keeps the finally block from disposing the
            // returned instance. If Bind throws, server is still set and gets disposed.
            var bound = server;
            server = null;
            return bound;
        }
        finally
        {
            server?.Dispose();
        }
    }

    /// <summary>Binds the bound vault's endpoint at <paramref name="pipeName" />; until this runs there is no surface for
    /// an agent to reach.</summary>
    public void Bind(string pipeName)
    {
        ArgumentNullException.ThrowIfNull(pipeName);
        ObjectDisposedException.ThrowIf(_disposed, this);

        if (_listener is not null)
        {
            throw new InvalidOperationException("the vault's endpoint is already bound");
        }

        _listener = new ApproverListener(pipeName, Authority);
    }

    /// <summary>Serves agent requests until cancelled.</summary>
    /// <remarks>Throws when nothing is bound — binding happens first — and the listener's own faults stop the loop;
    /// the caller that holds the server owns what they mean.</remarks>
    public Task RunAsync(CancellationToken cancellationToken)
    {
        // The listener reference is read once, so the loop runs on the listener bound at the time
        // of the call.
        var listener = _listener
                       ?? throw new InvalidOperationException("the vault's endpoint is not bound");
        return listener.RunAsync(cancellationToken);
    }

    /// <summary>Releases the listener and the compactions, seals the checkpoints and releases the approval gate;
    /// idempotent.</summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        // The listener goes first, so no request arrives while the parts behind it shut down. The
        // gate goes last.
        _listener?.Dispose();
        _compactions.Dispose();
        _checkpoints.Seal();
        _gate.Dispose();
    }
}
