/*
 * The one answerer behind a vault's endpoint. An attach is granted the session id of the lifetime
 * the vault is unlocked under, and every later request must carry it: a vault locked or unlocked
 * anew since then refuses the old session. Each kind of request goes to the service that decides
 * it (credentials, names and searches, linked sets, edits, saves, item changes, browsers, env, run and shell loads), and every answer is recorded
 * in the audit log before it leaves; a grant the log could not take is refused instead.
 */
using System.Collections.Concurrent;
using Qualelia.Core.Approval;
using Qualelia.Core.Audit;
using Qualelia.Core.Browser;
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Ownership;

/// <summary>Decides what a vault session answers on its endpoint.</summary>
public sealed partial class SessionAuthority : IApproverHandler
{
    /// <summary>
    /// Gives the path an attach request's vault is compared against, and the key that goes into
    /// every audit record written here.
    /// </summary>
    private readonly VaultIdentity _vault;
    /// <summary>
    /// Gives the lifetime the vault is unlocked under now, or null. Live() accepts it only when it
    /// is live and the environments still hold a vault for it.
    /// </summary>
    private readonly Func<SessionLifetime?> _current;
    /// <summary>
    /// Answers listings, finds and single credentials, checks the agent block rules for linked
    /// sets, and is told when a connection goes.
    /// </summary>
    private readonly ApproverHandler _credentials;
    /// <summary>
    /// Every answer passes through here before it leaves. A reply that would release something the
    /// log could not take is swapped for a refusal.
    /// </summary>
    private readonly RequestRecorder _recorder;
    /// <summary>
    /// Maps a lifetime to its open vault, and holds the launch passes and the approval gate the set
    /// window asks through.
    /// </summary>
    private readonly SessionEnvironments _environments;
    /// <summary>
    /// Locks the vault for a LockRequest or a paired browser's lock. The constructor makes a null
    /// action a no-op.
    /// </summary>
    private readonly Action _lockNow;
    private readonly TimeProvider _clock;
    /// <summary>
    /// The optional services are null when this process does not take that kind of request; each
    /// endpoint then refuses with NotImplemented, or, for browsers, Refused.
    /// </summary>
    private readonly SessionEditor? _editor;
    private readonly SessionBrowsers? _browsers;
    private readonly SessionSaver? _saver;
    private readonly SessionItemChanger? _changer;
    /// <summary>
    /// Built over the same environments, so env, run and shell loads see the vault that Refusal
    /// checked.
    /// </summary>
    private readonly SessionEnvReleaser _releaser;
    /// <summary>
    /// The last attach request per connection id. ClientOf and BrowserOf fill in client names and
    /// the browser from it, and Disconnected and Unbind remove it.
    /// </summary>
    private readonly ConcurrentDictionary<string, AttachRequest> _attached = new(StringComparer.Ordinal);
    /// <summary>
    /// The pairing each connection last checked in with through CheckBrowserAsync. LockBrowserAsync
    /// answers only connections found here, and Unbind uses it to find whom to detach.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _pairings = new(StringComparer.Ordinal);

    /// <summary>
    /// Only vault, current, credentials and audit are checked for null; lockNow and clock fall back
    /// to defaults, and the four services may be left out.
    /// </summary>
    public SessionAuthority(VaultIdentity vault, Func<SessionLifetime?> current, ApproverHandler credentials, Func<AuditLog?> audit,
        SessionEnvironments environments, Action lockNow, TimeProvider clock, SessionEditor? editor = null,
        SessionBrowsers? browsers = null, SessionSaver? saver = null, SessionItemChanger? changer = null)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(current);
        ArgumentNullException.ThrowIfNull(credentials);
        ArgumentNullException.ThrowIfNull(audit);
        _vault = vault;
        _current = current;
        _credentials = credentials;
        // The recorder calls the audit factory on each write, so a record always goes to whichever
        // log the factory hands out at that moment.
        _recorder = new RequestRecorder(audit);
        _environments = environments;
        _releaser = new SessionEnvReleaser(environments);
        _lockNow = lockNow ?? (() => { });
        _clock = clock ?? TimeProvider.System;
        _editor = editor;
        _browsers = browsers;
        _saver = saver;
        _changer = changer;
    }

    /// <summary>Told of a fault no request could be answered through.</summary>
    public Action<Exception>? Unexpected { get; init; }

    /// <summary>The clients attached now, by connection.</summary>
    public IReadOnlyDictionary<string, AttachRequest> Attached => _attached;

    /// <summary>
    /// Attach is the one request that carries no session, since it is how a client learns the id.
    /// In the shown code it writes no audit record.
    /// </summary>
    public ValueTask<AttachReply> AttachAsync(AttachRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        // A vault that is locked, or unlocked but with no vault held for its lifetime, has no id
        // to hand out.
        if (Live() is not { } lifetime)
        {
            return ValueTask.FromResult(AttachReply.Refused(AuditMethod.VaultLocked, "the vault is locked; unlock it in the qualelia app"));
        }

        // An empty vault path accepts whichever vault this process holds. A non-empty one must
        // name the same file, and a path that cannot be resolved counts as a different vault.
        if (request.Vault.Length > 0 && !Names(request.Vault))
        {
            return ValueTask.FromResult(AttachReply.Refused(AuditMethod.NoSession, "this qualelia process holds " + _vault.Path + ", not " + request.Vault));
        }

        // A second attach on the same connection replaces the first, so later records name the
        // newer client.
        _attached[connectionId] = request;
        // The client must send this id with every later request. After a lock or a new unlock,
        // Refusal turns it away with NoSession, and the client must attach again.
        return ValueTask.FromResult(AttachReply.To(lifetime.Id) with { OwnerVersion = CoreInfo.Version });
    }

    /// <summary>
    /// A session refusal returns here without an audit record. A refusal in FindAsync, by contrast,
    /// is recorded as a denied finding.
    /// </summary>
    public ValueTask<NamesReply> ListAsync(NamesRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (Refusal(request.Session) is { } refused)
        {
            return ValueTask.FromResult(new NamesReply(false, [], refused.Reason, true) { Refusal = refused.Method });
        }

        return Listed(request, connectionId, cancellationToken);
    }

    /// <summary>
    /// The record depends on whether the credential handler refused. A refusal is logged as a
    /// denied listing with its method and reason; a success is logged with the number of names
    /// only.
    /// </summary>
    private async ValueTask<NamesReply> Listed(NamesRequest request, string connectionId, CancellationToken cancellationToken)
    {
        var reply = await _credentials.ListAsync(request, connectionId, cancellationToken).ConfigureAwait(false);
        var client = ClientOf(connectionId, null, null, request.ClientLabel);
        var recorded = reply.Refusal is { } method
            ? _recorder.Recorded(RequestRecords.Listing(client, AuditDecision.Denied, method, reply.Reason, request.Exposure, request.Session, _vault.Key))
            : _recorder.Recorded(RequestRecords.Listed(client, reply.Names.Count, request.Exposure, request.Session, _vault.Key));
        // A refusal passes through even when unrecorded, since it releases nothing. A listing the
        // log could not take is replaced by an empty one. For example, five names with a failed
        // record come back as no names with method Failed.
        return recorded || reply.Refusal is not null
            ? reply with { Session = request.Session, Recorded = recorded }
            : new NamesReply(true, [], "the audit log could not be written, so nothing was listed", true) { Refusal = AuditMethod.Failed };
    }

    /// <summary>
    /// Unlike ListAsync, a stale or locked session is still recorded, as a denied finding of the
    /// query.
    /// </summary>
    public async ValueTask<FindReply> FindAsync(FindRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        var reply = Refusal(request.Session) is { } refused
            ? new FindReply(false, [], refused.Reason, true) { Refusal = refused.Method }
            : await _credentials.FindAsync(request, connectionId, cancellationToken).ConfigureAwait(false);
        var client = ClientOf(connectionId, null, null, request.ClientLabel);
        var recorded = _recorder.Recorded(reply.Refusal is { } method
            ? RequestRecords.Finding(client, request.Query, AuditDecision.Denied, method, reply.Reason, request.Exposure, request.Session, _vault.Key)
            : RequestRecords.Found(client, request.Query, reply.Found, request.Exposure, request.Session, _vault.Key));
        return recorded || reply.Refusal is not null
            ? reply with { Session = request.Session, Recorded = recorded }
            : new FindReply(true, [], "the audit log could not be written, so nothing was found", true) { Refusal = AuditMethod.Failed };
    }

    /// <summary>
    /// A session refusal takes the place of the handler's answer, so both paths reach the same
    /// record below.
    /// </summary>
    public async ValueTask<CredentialReply> RequestAsync(CredentialRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        var reply = Refusal(request.Session) is { } refused
            ? new CredentialReply(AuditDecision.Denied, refused.Method, refused.Reason)
            : await _credentials.RequestAsync(request, connectionId, cancellationToken).ConfigureAwait(false);
        // An attachment request is logged under the field name "attachment" rather than the
        // requested field. The reply's entry goes in only when the handler named one.
        var record = RequestRecords.Credential(ClientOf(connectionId, request.ClientName, request.ClientVersion, request.ClientLabel),
            request.Entry, request.Attachment is null ? request.Field : "attachment", RequestRecords.Naming(request.Attachment, request.Reason),
            reply.Decision, reply.Method, reply.Reason ?? string.Empty, reply.Entry.Length > 0 ? reply.Entry : null, request.Exposure,
            request.Session, _vault.Key);
        // Only a recorded reply is stamped with the session and Recorded = true.
        if (_recorder.Recorded(record))
        {
            return reply with { Session = request.Session, Recorded = true };
        }

        // No value leaves that the log does not hold.
        return reply.Decision == AuditDecision.Granted
            ? new CredentialReply(AuditDecision.Denied, AuditMethod.Failed, "the audit log could not be written, so nothing was released")
            : reply;
    }

    /// <summary>
    /// A launch pass goes its own way before the session check, because ReleaseLaunchAsync checks
    /// the pass against the live lifetime rather than a session the request carries.
    /// </summary>
    public async ValueTask<EnvReply> ReleaseEnvAsync(EnvRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (request.Launch is not null)
        {
            return await ReleaseLaunchAsync(request, connectionId, cancellationToken).ConfigureAwait(false);
        }

        var reply = Refusal(request.Session, out var lifetime) is { } refused
            ? new EnvReply(EnvResolved.Refused(request.Project, EnvOutcome.NoSession, null, request.Profile, null), refused.Reason)
            {
                Refusal = refused.Method,
            }
            : await _releaser.EnvAsync(request, ClientOf(connectionId, null, null, null), lifetime, cancellationToken).ConfigureAwait(false);
        // A reply with no refusal method is logged as a prompt release.
        return RecordedEnv(request.Project, request.Profile, reply, RequestRecords.EnvRun(request.Project, request.Profile,
            reply.Refusal ?? AuditMethod.Prompt, reply, request.Session, _vault.Key));
    }

    /// <summary>Releases the environment a launch pass was issued for, once.</summary>
    public ValueTask<EnvReply> ReleaseLaunchAsync(EnvRequest request, string connectionId, CancellationToken cancellationToken)
    {
        // The session is not checked; the live lifetime and the pass together decide the answer.
        ArgumentNullException.ThrowIfNull(request);
        var lifetime = Live();
        LaunchClaim? claim = null;
        // The pass is taken only when a lifetime is live, the request carries a pass, the
        // environments keep launch passes, and TryTake accepts it for this lifetime's id. The
        // refusal text below tells the client a pass works once.
        var taken = lifetime is not null && request.Launch is { } pass && _environments.Launches is { } launches
            && launches.TryTake(pass, lifetime.Id, out claim);
        var reply = taken
            ? _releaser.Launch(claim!, lifetime!)
            : new EnvReply(EnvResolved.Refused(request.Project, EnvOutcome.Unauthorized, null, request.Profile, null),
                "the launch pass is not one this vault issued, or it was used") { Refusal = AuditMethod.NoSession };
        // When a pass was taken, the record and the refusal name the project and profile it was
        // issued for, whatever the request says.
        var project = claim?.Project ?? request.Project;
        var profile = claim?.Profile ?? request.Profile;
        // The record uses the live lifetime's id, since the request's session is not consulted. It
        // is marked confirmed in the app only when a pass was taken, and uses Pressed when the
        // claim says it was pressed.
        return ValueTask.FromResult(RecordedEnv(project, profile, reply, RequestRecords.EnvRun(project, profile,
            reply.Refusal ?? (claim?.Pressed == true ? AuditMethod.Pressed : AuditMethod.Prompt), reply, lifetime?.Id, _vault.Key,
            confirmedInApp: taken, opensTerminal: claim?.OpensTerminal == true)));
    }

    /// <summary>
    /// The approval gate's asker is keyed by the client label (empty when none) and the connection,
    /// so a prompt shown for this run names who asked.
    /// </summary>
    public async ValueTask<RunReply> ReleaseRunAsync(RunRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        var client = ClientOf(connectionId, request.ClientName, request.ClientVersion, request.ClientLabel);
        var reply = Refusal(request.Session, out var lifetime) is { } refused
            ? new RunReply(EnvResolved.Refused(request.Project ?? string.Empty, EnvOutcome.NoSession, null, request.Profile, null),
                refused.Method, refused.Reason)
            : await _releaser.RunAsync(request, client, ApprovalGate.Asker(request.ClientLabel ?? string.Empty, connectionId), lifetime, cancellationToken).ConfigureAwait(false);
        // Only a resolved set counts as a grant. Any other outcome is recorded as denied, with the
        // reply's method and reason.
        var granted = reply.Set.Outcome == EnvOutcome.Resolved;
        // Only the first word of the command is recorded by name; RunArguments.Of derives the rest
        // of the record from the request.
        var recorded = _recorder.Recorded(RequestRecords.Run(client, Audit.RunArguments.Of(request), request.Command.FirstOrDefault(),
            granted ? AuditDecision.Granted : AuditDecision.Denied, reply.Method, reply.Reason, reply.Entries, request.Exposure, request.Session, _vault.Key));
        // A resolved run the log could not take becomes Unusable with method Failed. Otherwise the
        // reply is stamped with the session and whether it was recorded.
        return granted && !recorded
            ? new RunReply(EnvResolved.Refused(request.Project ?? string.Empty, EnvOutcome.Unusable, null, request.Profile, null), AuditMethod.Failed,
                "the audit log could not be written, so nothing was released")
            : reply with { Session = request.Session, Recorded = recorded };
    }

    /// <summary>
    /// The releaser returns the reply together with the method to record. The caller is identified
    /// by the pipe caller's process lineage, not by an attach.
    /// </summary>
    public async ValueTask<EnvReply> LoadShellAsync(ShellLoadRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        var (reply, method) = Refusal(request.Session, out var lifetime) is { } refused
            ? (new EnvReply(EnvResolved.Refused(request.Project, EnvOutcome.NoSession, null, request.Stage, null), refused.Reason),
                refused.Method)
            : await _releaser.ShellAsync(request, PipeCaller.Lineage, lifetime, cancellationToken).ConfigureAwait(false);
        // The method is put on the reply only when the set did not resolve and the releaser left
        // no refusal of its own, so a successful load carries no refusal.
        return RecordedEnv(request.Project, request.Stage, reply with { Refusal = reply.Refusal ?? (reply.Set.Outcome == EnvOutcome.Resolved ? null : method) },
            RequestRecords.ShellLoad(request.Shell, request.Project, request.Stage, method, reply, request.Directory, request.Session, _vault.Key));
    }

    /// <summary>
    /// Only asks whether an earlier shell grant still holds for this caller's lineage. The shown
    /// code writes no audit record.
    /// </summary>
    public ValueTask<ShellAliveReply> IsShellGrantAliveAsync(ShellLoadRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        return ValueTask.FromResult(Refusal(request.Session, out var lifetime) is { } refused
            ? new ShellAliveReply(false, refused.Reason)
            : _releaser.Alive(request, PipeCaller.Lineage, lifetime));
    }

    /// <summary>The reply once <paramref name="record"/> is in the log; values the log does not hold are not released.</summary>
    private EnvReply RecordedEnv(string project, string? profile, EnvReply reply, AuditRecord record)
    {
        // The record is written before the outcome is looked at. An unresolved reply is returned
        // unchanged even when the write failed, since it carries no values.
        var recorded = _recorder.Recorded(record);
        return reply.Set.Outcome == EnvOutcome.Resolved && !recorded
            ? new EnvReply(EnvResolved.Refused(project, EnvOutcome.Unusable, null, profile, null), "the audit log could not be written") { Refusal = AuditMethod.Failed }
            : reply;
    }

    /// <summary>A linked set: two to four fields the person allows together in the set window, each recorded as released; a field the agent rules block refuses the set unasked.</summary>
    public async ValueTask<SetReply> RequestSetAsync(SetRequest request, string connectionId, CancellationToken cancellationToken)
    {
        // The checks below run in a fixed order: session, request shape, exposure, then each
        // item's reach and block rules. The first failure refuses the whole set, and the person is
        // never asked.
        ArgumentNullException.ThrowIfNull(request);
        var client = ClientOf(connectionId, request.ClientName, request.ClientVersion, request.ClientLabel);
        // The set is named in the log as entry · field pairs joined by commas. For example, items
        // (a, user) and (b, pin) give "a · user, b · pin".
        var set = string.Join(", ", request.Items.Select(static item => item.Entry + " · " + item.Field));
        // Every refusal is recorded as a refused set with no fields, and reports whether that
        // write succeeded.
        SetReply Denied(AuditMethod method, string reason)
        {
            var recorded = _recorder.Recorded(RequestRecords.SetRefused(client, set, request.Items, request.Reason, method, reason, [], request.Exposure, request.Session, _vault.Key));
            return new SetReply { Decision = AuditDecision.Denied, Method = method, Reason = reason, Session = request.Session, Recorded = recorded };
        }

        if (Refusal(request.Session, out var lifetime) is { } refused)
        {
            return Denied(refused.Method, refused.Reason);
        }

        if (SetRequestRules.Check(request.Items, request.Reason) is { } problem)
        {
            return Denied(AuditMethod.InvalidRequest, $"the request's {problem.Argument} {problem.Rule}");
        }

        if (!EntryExposure.TryCreate(request.Exposure, out var exposure, out var badExposure))
        {
            return Denied(AuditMethod.InvalidRequest, "this bridge's --expose is not usable: " + badExposure);
        }

        // The source asks the environments for the lifetime's vault on each use, so reads after
        // the prompt see the vault as it is then.
        var source = new VaultCredentialSource(() => _environments.VaultFor(lifetime), _clock);
        var names = new List<EntryName>();
        foreach (var item in request.Items)
        {
            // An item is out of scope when its entry does not resolve, or when the bridge's
            // exposure does not reach that field. The reply shows a sanitized, length-capped form
            // of the name the client sent.
            if (!source.TryResolve(item.Entry, out var name, out _) || !EntryExposure.Permits(exposure!.Reach(name, source.Tags(name)), item.Field))
            {
                return Denied(AuditMethod.OutOfScope, "no item this bridge can see answers to " + EntryNameSanitizer.Sanitize(item.Entry, EntryNameSanitizer.MaximumLength).Text);
            }

            // A blocked field refuses the set before any prompt goes up, with the reason the block
            // rules gave.
            if (_credentials.Blocked(source, request.ClientLabel, name, item.Field, out _, out _) is { } blocked)
            {
                return Denied(AuditMethod.Blocked, blocked);
            }

            // The names stay in the same order as request.Items. The Zip calls below rely on that
            // to pair each name with its field.
            names.Add(name);
        }

        var prompt = SetPrompt.For(request.ClientName, request.ClientLabel, names.Zip(request.Items, static (name, item) => (name, item.Field)), request.Reason);
        // One key is asked for each entry and field pair, and a single answer decides all of them
        // together.
        var answer = await _environments.Gate.AskAsync([.. names.Zip(request.Items, static (name, item) => ApprovalGate.FieldKey(EntryHandle.For(name), item.Field))],
            prompt, cancellationToken, ApprovalGate.Asker(request.ClientLabel, connectionId)).ConfigureAwait(false);
        // The vault may be locked while the prompt is up. A release to a lifetime that is no
        // longer live is refused as VaultLocked, whatever the person answered.
        if (!answer.Releases() || !lifetime.IsLive)
        {
            return Denied(lifetime.IsLive ? answer.ToAuditMethod() : AuditMethod.VaultLocked, "a person did not allow the set");
        }

        var fields = new List<SetField>();
        foreach (var (name, item) in names.Zip(request.Items))
        {
            // A field missing after approval refuses the whole set, and any values read before it
            // are dropped.
            if (!source.TryRead(name, item.Field, out var value, out _, out _))
            {
                return Denied(AuditMethod.Unfillable, $"{ApprovalPrompt.Shown(name)} holds no {EntryNameSanitizer.Sanitize(item.Field, 64).Text}");
            }

            // The secret buffer is disposed once it has been copied into the reply's string.
            using (value)
            {
                fields.Add(new SetField { Entry = ApprovalPrompt.Shown(name), Field = item.Field, Value = new string(value.Value), Item = source.ItemId(name) });
            }
        }

        // No value leaves that the log does not hold.
        return RequestRecords.SetReleased(client, set, request.Items, request.Reason, fields, "a person allowed the set", request.Exposure, request.Session, _vault.Key).All(_recorder.Recorded)
            ? new SetReply { Decision = AuditDecision.Granted, Method = AuditMethod.Prompt, Reason = "granted", Fields = fields, Session = request.Session, Recorded = true }
            : new SetReply { Decision = AuditDecision.Denied, Method = AuditMethod.Failed, Reason = "the audit log could not be written, so nothing was released", Session = request.Session };
    }

    /// <summary>
    /// A lock needs the current session but writes no audit record in the shown code.
    /// </summary>
    public ValueTask<LockReply> LockAsync(LockRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (Refusal(request.Session) is { } refused)
        {
            return ValueTask.FromResult(new LockReply(false, refused.Reason));
        }

        _lockNow();
        return ValueTask.FromResult(new LockReply(true, "locked"));
    }

    /// <summary>
    /// A missing session is compared as an empty string.
    /// </summary>
    public async ValueTask<EditReply> EditAsync(EditRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (Refusal(request.Session ?? string.Empty, out var lifetime) is { } refused)
        {
            return new EditReply(AuditDecision.Denied, refused.Method, refused.Reason);
        }

        if (_editor is null)
        {
            return new EditReply(AuditDecision.Denied, AuditMethod.NotImplemented, "this qualelia process takes no edits");
        }

        // The editor gets this recorder so that a granted edit is recorded together with its
        // write; the returned reply says whether that happened.
        bool Record(EditReply reply) =>
            _recorder.Recorded(RequestRecords.Edit(ClientOf(connectionId, null, null, null), request.Edit, reply.Decision, reply.Method, request.Session, _vault.Key));
        // The lifetime's Waiting is passed along with the cancellation token, for the editor to
        // use while its decision is pending.
        var decided = await _editor.DecideAsync(request, lifetime, Record, lifetime.Waiting, cancellationToken).ConfigureAwait(false);

        // A grant was recorded with its write; a refusal is recorded here.
        return decided.Recorded ? decided : decided with { Recorded = Record(decided) };
    }

    /// <summary>
    /// Same shape as EditAsync, but the save record also names the client and the reply's reason.
    /// </summary>
    public async ValueTask<SaveReply> SaveAsync(SaveRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (Refusal(request.Session ?? string.Empty, out var lifetime) is { } refused)
        {
            return new SaveReply(AuditDecision.Denied, refused.Method, refused.Reason);
        }

        if (_saver is null)
        {
            return new SaveReply(AuditDecision.Denied, AuditMethod.NotImplemented, "this qualelia process does not save values agents ask for");
        }

        var client = ClientOf(connectionId, request.ClientName, request.ClientVersion, request.ClientLabel);
        bool Record(SaveReply reply) => _recorder.Recorded(RequestRecords.Save(client, request, reply.Decision, reply.Method, reply.Reason, request.Session, _vault.Key));
        // The saver records a grant inside its write, so a value that could not be recorded is not
        // kept.
        var decided = await _saver.DecideAsync(request, connectionId, lifetime, Record, lifetime.Waiting, cancellationToken).ConfigureAwait(false);

        // A grant was recorded with its write; a refusal is recorded here.
        return decided.Recorded ? decided : decided with { Recorded = Record(decided) };
    }

    /// <summary>
    /// The item-change record also carries what the changer resolved and the item it settled on.
    /// </summary>
    public async ValueTask<ItemChangeReply> ChangeItemAsync(ItemChangeRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (Refusal(request.Session, out var lifetime) is { } refused)
        {
            return new ItemChangeReply(AuditDecision.Denied, refused.Method, refused.Reason);
        }

        if (_changer is null)
        {
            return new ItemChangeReply(AuditDecision.Denied, AuditMethod.NotImplemented, "this qualelia process does not change items agents ask about");
        }

        var client = ClientOf(connectionId, request.ClientName, request.ClientVersion, request.ClientLabel);
        bool Record(SessionItemChanger.Decided made) => _recorder.Recorded(RequestRecords.ItemChange(client, request, made.Reply.Decision, made.Reply.Method, made.Reply.Reason,
            made.Resolved, made.Item, request.Session, _vault.Key));
        // The decision reports Recorded when its grant was written with its record, and Unrecorded
        // for repeats a cooldown holds back. Such repeats get no second record here.
        var decided = await _changer.DecideAsync(request, connectionId, lifetime, Record, lifetime.Waiting, cancellationToken).ConfigureAwait(false);

        // A grant was recorded with its write; a refusal is recorded here, but for the repeats a cooldown leaves out.
        return decided.Reply with { Recorded = decided.Recorded || (!decided.Unrecorded && Record(decided)) };
    }

    /// <summary>
    /// Browser requests carry no session; the browser service decides them, given the browser this
    /// connection attached as.
    /// </summary>
    public ValueTask<BrowserReply> PairBrowserAsync(BrowserPairRequest request, string connectionId, CancellationToken cancellationToken) =>
        _browsers is null ? Unanswered() : _browsers.PairAsync(request, BrowserOf(connectionId), connectionId, cancellationToken);

    public ValueTask<BrowserReply> CheckBrowserAsync(BrowserCheckRequest request, string connectionId, CancellationToken cancellationToken)
    {
        if (_browsers is null)
        {
            return Unanswered();
        }

        // The pairing is stored before the check's result is known. That lets LockBrowserAsync,
        // and Unbind for a removed pairing, act on this connection.
        _pairings[connectionId] = request.Pairing;
        return _browsers.CheckAsync(request, BrowserOf(connectionId), connectionId, cancellationToken);
    }

    /// <summary>
    /// List and release refusals use their own reply types, but the same refusal text as
    /// Unanswered.
    /// </summary>
    public ValueTask<BrowserListReply> ListBrowserAsync(BrowserListRequest request, string connectionId, CancellationToken cancellationToken) =>
        _browsers is null
            ? ValueTask.FromResult(new BrowserListReply(BrowserOutcome.Refused, "this qualelia process does not answer browsers"))
            : _browsers.ListAsync(request, BrowserOf(connectionId), connectionId, cancellationToken);

    public ValueTask<BrowserFillReply> ReleaseBrowserAsync(BrowserReleaseRequest request, string connectionId, CancellationToken cancellationToken) =>
        _browsers is null
            ? ValueTask.FromResult(new BrowserFillReply(BrowserOutcome.Refused, "this qualelia process does not answer browsers"))
            : _browsers.ReleaseAsync(request, BrowserOf(connectionId), connectionId, cancellationToken);

    public ValueTask<BrowserReply> ShowBrowserAsync(BrowserShowRequest request, string connectionId, CancellationToken cancellationToken) =>
        _browsers is null ? Unanswered() : _browsers.ShowAsync(request, BrowserOf(connectionId), connectionId, cancellationToken);

    /// <summary>
    /// Only a connection that has checked in with a pairing may lock; no session id is needed.
    /// </summary>
    public ValueTask<BrowserReply> LockBrowserAsync(BrowserLockRequest request, string connectionId, CancellationToken cancellationToken)
    {
        if (_browsers is null || !_pairings.ContainsKey(connectionId))
        {
            return Unanswered();
        }

        _lockNow();
        return ValueTask.FromResult(new BrowserReply(BrowserOutcome.Done, "locked"));
    }

    /// <summary>Forgets what the connection attached as.</summary>
    public void Disconnected(string connectionId)
    {
        // Removes everything held for the connection: its attach, its pairing, and the credential
        // handler's own state for it.
        _attached.TryRemove(connectionId, out _);
        _pairings.TryRemove(connectionId, out _);
        _credentials.Disconnected(connectionId);
    }

    /// <summary>Detaches every connection checked in under <paramref name="pairing"/>, which was just removed.</summary>
    public void Unbind(string pairing)
    {
        // A ConcurrentDictionary may be changed while it is being enumerated, so connections can
        // be removed inside this loop.
        foreach (var (connection, held) in _pairings)
        {
            if (string.Equals(held, pairing, StringComparison.Ordinal))
            {
                _pairings.TryRemove(connection, out _);
                // With its attach gone, the connection's later client and browser lookups fall
                // back to defaults.
                _attached.TryRemove(connection, out _);
            }
        }
    }

    /// <summary>Merges what another program saved into the held vault, installs the merged copy through <paramref name="swap"/>, and records it.</summary>
    public VaultMergeSave Merge(Vault vault, Func<Vault, bool> swap, string surface)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(swap);
        // A null merge result means nothing to merge, and is reported as Unchanged.
        var merged = vault.MergeConflictedCopy(vault.Path, true)
            ?? new VaultMergeSave(VaultMergeSaveOutcome.Unchanged, "nothing to merge");
        // A merged copy that swap does not take is disposed here. Once swap takes it, it belongs
        // to whatever swap installed it into.
        if (merged.Copy is { } copy && !swap(copy))
        {
            copy.Dispose();
        }

        if (merged.Report is { } report)
        {
            // A merge is recorded only when it produced a report, and the result of the write is
            // not checked. The session id is null when no lifetime is live.
            _recorder.Recorded(RequestRecords.Merge(AuditClient.Of("qualelia", CoreInfo.Version, surface), report, Live()?.Id, _vault.Key));
        }

        return merged;
    }

    /// <summary>
    /// Being live is not enough: the environments must also hold a vault for the lifetime. A
    /// lifetime whose vault has gone is treated like a locked vault.
    /// </summary>
    private SessionLifetime? Live() => _current() is { IsLive: true } lifetime && _environments.VaultFor(lifetime) is not null ? lifetime : null;

    private bool Names(string vault)
    {
        try
        {
            // IO, argument and access errors from comparing the paths count as not the same file.
            return PathIdentity.SameFile(vault, _vault.Path);
        }
        catch (Exception exception) when (exception is IOException or ArgumentException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>Why <paramref name="session"/> gets no answer now, or null when it does.</summary>
    private (AuditMethod Method, string Reason)? Refusal(string session) => Refusal(session, out _);

    /// <summary>
    /// Why <paramref name="session"/> gets no answer now, or null when it does, with the live
    /// <paramref name="lifetime"/> it is answered under (null when refused). A request asks once,
    /// so what it goes on with is the lifetime this check saw.
    /// </summary>
    private (AuditMethod Method, string Reason)? Refusal(string session, out SessionLifetime lifetime)
    {
        // On every refusal path the lifetime stays null. Callers read it only when null comes
        // back.
        lifetime = null!;
        if (Live() is not { } live)
        {
            return (AuditMethod.VaultLocked, "the vault is locked; unlock it in the qualelia app");
        }

        // The id must match exactly, so a session from an earlier unlock is refused even while the
        // vault is open.
        if (!string.Equals(session, live.Id, StringComparison.Ordinal))
        {
            return (AuditMethod.NoSession, "this session is not the vault's current one; attach again");
        }

        lifetime = live;
        return null;
    }

    private AuditClient ClientOf(string connectionId, string? name, string? version, string? label)
    {
        // Each of name, version and label is taken from the request when given, and otherwise from
        // the attach. For example, a request with a name but no label gets the attach's label.
        var attached = _attached.TryGetValue(connectionId, out var request) ? request.Client : null;
        return AuditClient.Of(name ?? attached?.Name, version ?? attached?.Version, label ?? attached?.Label);
    }

    /// <summary>
    /// The browser is matched by caller name, ignoring case. A connection that never attached, or
    /// named an unknown browser, is treated as a fixed default identity.
    /// </summary>
    private BrowserIdentity BrowserOf(string connectionId) =>
        _attached.TryGetValue(connectionId, out var request) && BrowserIdentity.All.FirstOrDefault(browser =>
            string.Equals(browser.Caller, request.Browser, StringComparison.OrdinalIgnoreCase)) is { } known
            ? known
            : BrowserIdentity.ChromeWebStore;

    private static ValueTask<BrowserReply> Unanswered() =>
        ValueTask.FromResult(new BrowserReply(BrowserOutcome.Refused, "this qualelia process does not answer browsers"));
}
