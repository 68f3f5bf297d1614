/*
 * Declares the contract a local IPC host calls for each request arriving on a connection,
 * identified by a connection id string. Attach, list, credential, environment release and
 * Disconnected have no body, so every implementation must supply them. Every other member is a
 * default interface method that builds a refusal and returns it as an already-completed ValueTask,
 * touching no stored state. A handler for a process that does not own the unlocked store can
 * therefore implement only the five required members and inherit a refusal with a fixed reason for
 * everything else.
 */
namespace Qualelia.Core.Ipc;

using Qualelia.Core.Audit;

public interface IApproverHandler
{
    ValueTask<AttachReply> AttachAsync(AttachRequest request, string connectionId, CancellationToken cancellationToken);

    ValueTask<NamesReply> ListAsync(NamesRequest request, string connectionId, CancellationToken cancellationToken);

    ValueTask<CredentialReply> RequestAsync(CredentialRequest request, string connectionId, CancellationToken cancellationToken);

    ValueTask<EnvReply> ReleaseEnvAsync(EnvRequest request, string connectionId, CancellationToken cancellationToken);

    /// <summary>
    /// Disconnected is synchronous and has no default, so every implementation must decide what to
    /// release when a connection ends.
    /// </summary>
    void Disconnected(string connectionId);

    /// <summary>
    /// Checks for a null request first because the refusal reads request.Project and request.Stage,
    /// so a null request throws ArgumentNullException instead of a NullReferenceException.
    /// </summary>
    ValueTask<EnvReply> LoadShellAsync(ShellLoadRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The refused result echoes the requested project and stage back to the caller with
        // outcome NoSession and null in the other two positions.
        return ValueTask.FromResult(new EnvReply(EnvResolved.Refused(request.Project, EnvOutcome.NoSession, null, request.Stage, null), "this qualelia process does not load shells"));
    }

    /// <summary>
    /// No null check here: the reply never reads the request, so even a null request gets the same
    /// false answer.
    /// </summary>
    ValueTask<ShellAliveReply> IsShellGrantAliveAsync(ShellLoadRequest request, string connectionId, CancellationToken cancellationToken) =>
        ValueTask.FromResult(new ShellAliveReply(false, "this qualelia process does not load shells"));

    ValueTask<LockReply> LockAsync(LockRequest request, string connectionId, CancellationToken cancellationToken) =>
        ValueTask.FromResult(new LockReply(false, "this qualelia process does not lock on request"));

    /// <summary>
    /// Follows the same pattern as LoadShellAsync, except request.Profile fills the slot that the
    /// stage took there.
    /// </summary>
    ValueTask<EnvReply> ReleaseTokenEnvAsync(TokenEnvRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        return ValueTask.FromResult(new EnvReply(EnvResolved.Refused(request.Project, EnvOutcome.NoSession, null, request.Profile, null), "this qualelia process does not accept tokens"));
    }

    // Running a command needs the unlocked core, so this process refuses even with a valid token.
    ValueTask<RunReply> ReleaseRunAsync(RunRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Project is coalesced to the empty string, so a run request without a project still gets
        // a refusal. AuditMethod.NoSession travels beside the refused result as the reason for the
        // record.
        return ValueTask.FromResult(new RunReply(EnvResolved.Refused(request.Project ?? string.Empty, EnvOutcome.NoSession, null, request.Profile, null), AuditMethod.NoSession, "this qualelia process does not run commands for agents"));
    }

    /// <summary>
    /// The match list is an empty array rather than null, so callers can enumerate a refused reply
    /// without checking it. Refusal is set to NoSession through the initializer.
    /// </summary>
    ValueTask<FindReply> FindAsync(FindRequest request, string connectionId, CancellationToken cancellationToken) =>
        ValueTask.FromResult(new FindReply(false, System.Array.Empty<FoundAccess>(), "this qualelia process does not search items", true)
        {
            Refusal = AuditMethod.NoSession
        });

    /// <summary>
    /// Denied paired with NoSession is the same decision and method that the edit, save and
    /// item-change defaults return below.
    /// </summary>
    ValueTask<SetReply> RequestSetAsync(SetRequest request, string connectionId, CancellationToken cancellationToken) =>
        ValueTask.FromResult(new SetReply { Decision = AuditDecision.Denied, Method = AuditMethod.NoSession, Reason = "this qualelia process does not release linked sets" });

    ValueTask<RulesChangeReply> ChangeRulesAsync(RulesChangeRequest request, string connectionId, CancellationToken cancellationToken) =>
        ValueTask.FromResult(new RulesChangeReply(false, "this qualelia process keeps no agent rules"));

    // A change arriving from a terminal reaches the process that owns the unlocked store, so one that does not
    // own it names itself rather than relaying the request on.
    ValueTask<EditReply> EditAsync(EditRequest request, string connectionId, CancellationToken cancellationToken) =>
        ValueTask.FromResult(new EditReply(AuditDecision.Denied, AuditMethod.NoSession, "this qualelia process does not take changes from a terminal"));

    ValueTask<SaveReply> SaveAsync(SaveRequest request, string connectionId, CancellationToken cancellationToken) =>
        ValueTask.FromResult(new SaveReply(AuditDecision.Denied, AuditMethod.NoSession, "this qualelia process does not save values agents ask for"));

    // An item change, its expiry, and a change to which clients see an item, all of which reach the
    // one process that owns the unlocked store.
    ValueTask<ItemChangeReply> ChangeItemAsync(ItemChangeRequest request, string connectionId, CancellationToken cancellationToken) =>
        ValueTask.FromResult(new ItemChangeReply(AuditDecision.Denied, AuditMethod.NoSession, "this qualelia process does not change items agents ask about"));

    // A handler other than the store's own refuses every browser request.
    private const string _noBrowsers = "this qualelia process does not answer browsers";

    /// <summary>
    /// All six browser defaults share one constant reason and the Refused outcome, so any browser
    /// call against this handler gets an identical answer.
    /// </summary>
    ValueTask<BrowserReply> PairBrowserAsync(BrowserPairRequest request, string connectionId, CancellationToken cancellationToken) =>
        ValueTask.FromResult(new BrowserReply(BrowserOutcome.Refused, _noBrowsers));

    ValueTask<BrowserReply> CheckBrowserAsync(BrowserCheckRequest request, string connectionId, CancellationToken cancellationToken) =>
        ValueTask.FromResult(new BrowserReply(BrowserOutcome.Refused, _noBrowsers));

    ValueTask<BrowserListReply> ListBrowserAsync(BrowserListRequest request, string connectionId, CancellationToken cancellationToken) =>
        ValueTask.FromResult(new BrowserListReply(BrowserOutcome.Refused, _noBrowsers));

    ValueTask<BrowserFillReply> ReleaseBrowserAsync(BrowserReleaseRequest request, string connectionId, CancellationToken cancellationToken) =>
        ValueTask.FromResult(new BrowserFillReply(BrowserOutcome.Refused, _noBrowsers));

    ValueTask<BrowserReply> ShowBrowserAsync(BrowserShowRequest request, string connectionId, CancellationToken cancellationToken) =>
        ValueTask.FromResult(new BrowserReply(BrowserOutcome.Refused, _noBrowsers));

    ValueTask<BrowserReply> LockBrowserAsync(BrowserLockRequest request, string connectionId, CancellationToken cancellationToken) =>
        ValueTask.FromResult(new BrowserReply(BrowserOutcome.Refused, _noBrowsers));
}
