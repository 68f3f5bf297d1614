/*
 * Wraps an opened vault session together with the session host that serves agents while it is
 * unlocked. Most members pass straight through to that host: listener, launch, audit, rules,
 * pairing, client and prompt operations. Status and LaunchFailure combine the session's lock state
 * and lifetime id with the host's state. Disposal tears down the session and then the host, and
 * QuitAsync runs that disposal on the session's own thread.
 */
using Qualelia.Core;
using Qualelia.Core.Agents;
using Qualelia.Core.Approval;
using Qualelia.Core.Audit;
using Qualelia.Core.Clients;
using Qualelia.Core.Editing;
using Qualelia.Core.Ipc;
using Qualelia.Core.Ownership;

namespace Qualelia.App.Session;

/// <summary>
/// Everything the secrets authority does for an opened vault: the session itself, the host that
/// serves agents while the vault is unlocked, and the prompt that answers their requests.
/// </summary>
internal sealed class AppAuthority : IDisposable
{
    readonly SessionHost _host;

    /// <param name="approverOverride">Hands approving on to this program instead of the dialog.</param>
    /// <param name="requestLock">Locks the vault.</param>
    internal AppAuthority(AppVaultSession session, string? approverOverride, Func<IApprovalChannel> approvals, Action? requestLock = null, Action<Exception, string>? unexpected = null, PromptTurns? turns = null, Func<IReadOnlyList<AuditCheckpointKey>>? otherKeys = null, OwnerPairings? pairings = null)
    {
        ArgumentNullException.ThrowIfNull(session);
        Session = session;
        // The two-argument unexpected handler is adapted into a one-argument callback tagged
        // "SessionAuthority.Decided". The host is also told whether it runs on macOS.
        _host = new SessionHost(session, approverOverride, approvals, requestLock, OperatingSystem.IsMacOS(), unexpected is null ? null : exception => unexpected(exception, CrashReporting.OwnerSite), turns, otherKeys, pairings);
    }

    /// <summary>A lock request, posted through the given dispatcher.</summary>
    internal static Action RequestLock(AppVaultSession session, Action<Action> post)
    {
        ArgumentNullException.ThrowIfNull(session);
        ArgumentNullException.ThrowIfNull(post);
        // Each call of the returned action posts a lock with the Requested reason through the
        // dispatcher, instead of locking on the calling thread.
        return () => post(() => session.LockAsync(VaultLockReason.Requested));
    }

    internal AppVaultSession Session { get; }

    internal SessionAuthority? Answering => _host.Answering;

    /// <summary>
    /// What the window says about the vault: locked, held by another owner, serving, or why not.
    /// </summary>
    internal AuthorityStatus Status
    {
        get
        {
            // A locked vault reports who holds it when HeldBy is set, and otherwise reports plain
            // Locked.
            if (!this.Session.IsUnlocked)
                return this.Session.HeldBy is { } held ? new AuthorityStatus.HeldBy(held) : new AuthorityStatus.Locked();
            // An unlocked session with no lifetime id is still reported as Locked.
            string? id = this.Session.Lifetime?.Id;
            if (id is null)
                return new AuthorityStatus.Locked();
            // Serving needs the host's lifetime id to equal the session's under an ordinal comparison
            // and an owner to be present. A host whose lifetime id differs from the current id falls
            // through to NotServing.
            if (_host.Serving is (var lifetimeId, var address) && string.Equals(lifetimeId, id, StringComparison.Ordinal) && this.Session.Owner is { } control)
                return new AuthorityStatus.Serving(lifetimeId, address, control);
            // The host's recorded failure is preferred over the generic message.
            return new AuthorityStatus.NotServing(_host.Failure ?? "qualelia is not listening for agents on this vault");
        }
    }

    internal string? LaunchFailure
    {
        get
        {
            string? id = this.Session.IsUnlocked ? this.Session.Lifetime?.Id : null;
            // Returns null when the session is locked, when there is no lifetime, or when the host
            // is launching for this same lifetime id. Otherwise it returns the host's launch
            // failure or a generic message. For example, if Launching equals the current id, the
            // result is null even when LaunchFailure is set.
            return id is null ? null : string.Equals(_host.Launching, id, StringComparison.Ordinal) ? null : _host.LaunchFailure ?? "qualelia is not listening for Terminal";
        }
    }

    internal string? AuditFailure => _host.AuditFailure;

    internal string? LastAuditFailure => _host.LastAuditFailure;

    internal bool LastAuditFailureIsWrite => _host.LastAuditFailureIsWrite;

    internal bool ClaimAuditFailureNews() => _host.ClaimAuditFailureNews();

    internal event EventHandler<EditDone> TerminalEdited
    {
        // Adding and removing handlers forwards to the host's event, so this class keeps no
        // handler list of its own.
        add => _host.TerminalEdited += value;
        remove => _host.TerminalEdited -= value;
    }

    internal event EventHandler PairingsChanged
    {
        add => _host.PairingsChanged += value;
        remove => _host.PairingsChanged -= value;
    }

    /// <summary>What the approver is doing right now, for the window to show.</summary>
    internal ApproverActivity Activity => _host.Activity;

    internal bool TryRules([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out AgentRules? rules, out string? ignored)
        => _host.TryRules(out rules, out ignored);

    internal string? ItemShown(string? item) => _host.ItemShown(item);

    /// <summary>
    /// One read-modify-write of an agent's standing rules.
    /// </summary>
    internal RulesChangeReply ChangeRules(string agent, Func<AgentRules, AgentRules> change)
        => _host.ChangeRules(agent, change);

    internal IReadOnlyList<PairingRow> Pairings() => _host.Pairings();

    internal PairingRemoval RemovePairing(string id) => _host.RemovePairing(id);

    internal IReadOnlyList<ConnectedClient> Clients => _host.Clients;

    internal IReadOnlyList<ReleaseSeen> Released => _host.Released;

    internal bool ShowPrompt() => _host.ShowPrompt();

    internal bool IsAsking => _host.IsAsking;

    internal (string Pass, string Token)? IssueLaunch(LaunchClaim claim, string lifetimeId) => _host.IssueLaunch(claim, lifetimeId);

    internal void WithdrawLaunch(string pass) => _host.WithdrawLaunch(pass);

    internal bool RecordRun(EnvResolved set, string lifetimeId, bool pressed, bool opensTerminal = false) => _host.RecordRun(set, lifetimeId, pressed, opensTerminal);

    /// <summary>
    /// The session is disposed first, then the host.
    /// </summary>
    public void Dispose()
    {
        this.Session.Dispose();
        _host.Dispose();
    }

    /// <summary>Disposes the session and the host on the thread the session lives on.</summary>
    internal Task QuitAsync() => AppVaultSession.OnItsOwnThread(Dispose);
}
