/*
 * Answers an agent's asks for names and for credentials. A credential ask is checked for form and
 * for the bridge's exposure, resolved to one item (an ambiguous name is put to the person to pick
 * from), then decided by the agent rules: a block refuses, an allow answers without a prompt
 * (unless the item's profile is protected), and anything else is put to the person through the
 * approval gate. "Always allow" is remembered in the rules for that agent, item and field. The
 * value is read only after the decision; recording the answer is the authority's.
 */
using Qualelia.Core.Agents;
using Qualelia.Core.Approval;
using Qualelia.Core.Audit;
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Ownership;

/// <summary>The names and credentials a session gives agents.</summary>
public sealed class ApproverHandler : IApproverHandler
{
    /// <summary>
    /// The vault view behind every credential answer. It resolves names, offers choices when a name
    /// is ambiguous, and gives tags, item ids and the live-approval flag. Values are read from it
    /// only after a decision is made.
    /// </summary>
    private readonly ICredentialSource _source;
    private readonly VaultEntryNameLister _lister;
    private readonly ApprovalGate _gate;
    private readonly IAgentRules _rules;
    /// <summary>
    /// May be null; then the "was given" and "was refused" lines are simply not told to anyone.
    /// </summary>
    private readonly Action<string>? _narrate;

    /// <summary>
    /// Only narrate may be null; each of the other four dependencies throws ArgumentNullException
    /// when missing.
    /// </summary>
    public ApproverHandler(ICredentialSource source, VaultEntryNameLister lister, ApprovalGate gate, IAgentRules rules, Action<string>? narrate)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(lister);
        ArgumentNullException.ThrowIfNull(gate);
        ArgumentNullException.ThrowIfNull(rules);
        _source = source;
        _lister = lister;
        _gate = gate;
        _rules = rules;
        _narrate = narrate;
    }

    /// <summary>A handler standing alone hands each connection a session of its own.</summary>
    public ValueTask<AttachReply> AttachAsync(AttachRequest request, string connectionId, CancellationToken cancellationToken) =>
        ValueTask.FromResult(AttachReply.To(Convert.ToHexStringLower(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16))));

    /// <summary>
    /// The bridge's exposure is checked before the vault is touched, so an unusable --expose is
    /// reported as InvalidRequest even while the vault is locked. A lister that cannot list is
    /// reported as a locked vault.
    /// </summary>
    public ValueTask<NamesReply> ListAsync(NamesRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (!EntryExposure.TryCreate(request.Exposure, out var exposure, out var problem))
        {
            return ValueTask.FromResult(new NamesReply(true, [], "this bridge's --expose is not usable: " + problem, true) { Refusal = AuditMethod.InvalidRequest });
        }

        return ValueTask.FromResult(_lister.TryList(exposure!, out var names, out _)
            ? new NamesReply(true, names, string.Empty, true)
            : new NamesReply(false, [], "the vault is locked", true) { Refusal = AuditMethod.VaultLocked });
    }

    /// <summary>
    /// The checks run in order: exposure, then an empty query, then the rules, then the index. Each
    /// failure returns at once with its own refusal.
    /// </summary>
    public ValueTask<FindReply> FindAsync(FindRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (!EntryExposure.TryCreate(request.Exposure, out var exposure, out var problem))
        {
            return ValueTask.FromResult(new FindReply(true, [], "this bridge's --expose is not usable: " + problem, true) { Refusal = AuditMethod.InvalidRequest });
        }

        if (request.Query.IsEmpty)
        {
            return ValueTask.FromResult(new FindReply(true, [], "a search names text, a host, a kind, a related item or an environment", true) { Refusal = AuditMethod.InvalidRequest });
        }

        // The rules are read before indexing because ShowsUsername decides whether usernames go
        // into the index. Unreadable rules fall back to the defaults.
        var rules = Rules();
        if (!_lister.TryIndex(exposure!, rules.ShowsUsername, out var index, out _))
        {
            return ValueTask.FromResult(new FindReply(false, [], "the vault is locked", true) { Refusal = AuditMethod.VaultLocked });
        }

        // A host still matches by the item's site; only the reply leaves out origins and links while the rules hide them.
        var found = AccessIndex.Find(index, request.Query);
        // Only the reply is trimmed. Origin becomes null and the related-link list empty, after
        // matching has already used them.
        if (!rules.ShowsLinkedHosts)
        {
            found = [.. found.Select(item => new FoundAccess(item.Entry with { Origin = null }, []))];
        }

        // The completeness flag is true only when fewer items than AccessIndex.MaximumResults came
        // back. With a maximum of 50, exactly 50 results report false.
        return ValueTask.FromResult(new FindReply(true, found, string.Empty, found.Count < AccessIndex.MaximumResults) { Projects = AccessIndex.Projects(found, index) });
    }

    /// <summary>
    /// A credential ask passes through form, exposure, resolution (with a pick when ambiguous),
    /// exposure of the resolved item, rules, then the prompt. The value is read only at the end.
    /// Any step can end in Denied with its own audit method.
    /// </summary>
    public async ValueTask<CredentialReply> RequestAsync(CredentialRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        var label = request.ClientLabel ?? string.Empty;
        var client = request.ClientName ?? label;
        // For an attachment the rules, exposure and gate key all see the field "attachment", while
        // the prompt shows the name. Attachment "key.pem" gives field "attachment" and asked
        // "attachment key.pem".
        var field = request.Attachment is null ? request.Field : "attachment";
        var asked = request.Attachment is null ? field : "attachment " + request.Attachment;
        // The offending argument is sanitized and cut to 64 characters before it is echoed back to
        // the agent.
        if (CredentialRequestRules.Check(request.Entry, request.Field, request.Attachment, request.Reason) is { } problem)
        {
            return Denied(AuditMethod.InvalidRequest, $"'{EntryNameSanitizer.Sanitize(problem.Argument, 64).Text}' is not {problem.Rule}");
        }

        if (!EntryExposure.TryCreate(request.Exposure, out var exposure, out var badExposure))
        {
            return Denied(AuditMethod.InvalidRequest, "this bridge's --expose is not usable: " + badExposure);
        }

        // The gate uses this to tell askers apart by label and connection.
        var asker = ApprovalGate.Asker(label, connectionId);
        var picked = false;
        // Only an Ambiguous failure that TryChoose can list goes on to a pick. Every other failure
        // is denied with its mapped method and text.
        if (!_source.TryResolve(request.Entry, out var name, out var failure))
        {
            if (failure != CredentialFailure.Ambiguous || !_source.TryChoose(request.Entry, out var items, out _))
            {
                return Denied(MethodOf(failure), Said(failure, request.Entry));
            }

            var prompt = ApprovalPrompt.For(client, EntryName.Parse(request.Entry), asked, request.Reason, label) with
            {
                Candidates = [.. items.Select(item => Candidate(item, field))],
            };
            // NUL separators keep the entry and field apart in the gate's key. A pick for one
            // entry and field therefore never shares a key with a plain field ask.
            var pick = await _gate.AskPickingAsync("pick\0" + request.Entry + "\0" + field, prompt, cancellationToken, asker).ConfigureAwait(false);
            // Both conditions are needed: an answer that releases but carries no picked index is
            // still a refusal.
            if (!pick.Answer.Releases() || pick.Picked is not { } index)
            {
                return Denied(pick.Answer.ToAuditMethod(), "the person did not pick an item for " + ApprovalPrompt.Shown(EntryName.Parse(request.Entry)));
            }

            // The picked item replaces the resolution. Exposure and block rules below still apply
            // to it, so picking cannot reach past them.
            name = items[index].Name;
            picked = true;
        }

        var tags = _source.Tags(name);
        // Exposure is judged on the resolved item and its tags, not on the name as the agent wrote
        // it.
        if (!EntryExposure.Permits(exposure!.Reach(name, tags), field))
        {
            return Denied(AuditMethod.OutOfScope, ApprovalPrompt.Shown(name) + " is outside what this bridge exposes");
        }

        // The item id may be null. Then "always allow" is never offered, which keeps the item!
        // below from seeing null.
        var item = _source.ItemId(name);
        var live = _source.RequiresLiveApproval(name);
        AuditMethod method;
        // A block wins over everything, including a pick the person has just made.
        if (Blocked(_source, label, name, field, out var rules, out var decided) is { } blocked)
        {
            return Denied(AuditMethod.Blocked, blocked);
        }

        // The pick already put the question to the person, so no second prompt follows.
        if (picked)
        {
            method = AuditMethod.Picked;
        }
        else if (decided.Rule == CategoryRule.Allow && !live)
        {
            // An allow reached at item level is audited as AlwaysAllowed, and any other allow as
            // Allowed. A protected (live) item never skips the prompt.
            method = decided.Level == RuleLevel.Item ? AuditMethod.AlwaysAllowed : AuditMethod.Allowed;
        }
        else
        {
            // "Always" is offered only to a named agent, for an item with an id, not protected,
            // and while the rules have room to remember it.
            var prompt = ApprovalPrompt.For(client, name, asked, request.Reason, label) with
            {
                Protected = live,
                OffersAlways = AgentNames.IsNamed(label) && item is not null && !live && rules.HasRoom,
            };
            // The gate key is built from the entry's handle and the field, so asks for other
            // fields of one item are separate questions.
            var answer = await _gate.AskAsync(ApprovalGate.FieldKey(EntryHandle.For(name), field), prompt, cancellationToken, asker).ConfigureAwait(false);
            if (answer == ApprovalAnswer.AlwaysAllowed)
            {
                // The result of TryChange is ignored. If remembering fails, this one ask is still
                // released as AlwaysAllowed.
                _rules.TryChange(current => current.Remembering(new RememberedAnswer(label, item!, field, CategoryRule.Allow), confirmed: true), out _);
                method = AuditMethod.AlwaysAllowed;
            }
            else if (answer.Releases())
            {
                method = AuditMethod.Prompt;
            }
            else
            {
                // A refusal is narrated before the reply leaves; a rules block or a failed pick is
                // not narrated.
                _narrate?.Invoke($"{label} was refused {field} of {ApprovalPrompt.Shown(name)}");
                // The reply names the item as shown, so the agent learns which item refused even
                // when it asked by another form of the name.
                return Denied(answer.ToAuditMethod(), Refused(answer)) with { Entry = ApprovalPrompt.Shown(name) };
            }
        }

        // The value is read only after the decision, so a refused ask never reads the secret.
        ReleasedField? value;
        var read = request.Attachment is null
            ? _source.TryRead(name, request.Field, out value, out failure, out _)
            : _source.TryReadAttachment(name, request.Attachment, out value, out failure);
        if (!read)
        {
            // A read failure after approval still denies, naming the item as shown.
            return Denied(MethodOf(failure), Said(failure, ApprovalPrompt.Shown(name))) with { Entry = ApprovalPrompt.Shown(name) };
        }

        // The released field is disposed once its characters are copied into the reply string.
        using (value)
        {
            _narrate?.Invoke($"{label} was given {field} of {ApprovalPrompt.Shown(name)}");
            // A one-time code's remaining life is rounded up: 12.3 seconds gives 13. Anything
            // without CurrentFor gives 0.
            return new CredentialReply(AuditDecision.Granted, method, "granted")
            {
                Entry = ApprovalPrompt.Shown(name),
                Value = new string(value!.Value),
                CodeSeconds = value.CurrentFor is { } current ? (int)Math.Ceiling(current.TotalSeconds) : 0,
            };
        }
    }

    /// <summary>The agent rules as stored, or the defaults where none can be read.</summary>
    private AgentRules Rules() => _rules.TryRead(out var read, out _) ? read : AgentRules.Defaults;

    /// <summary>
    /// Why the agent rules block <paramref name="label"/> from <paramref name="field"/> of <paramref name="name"/>, or null
    /// when they do not; with the rules read and what they decided.
    /// </summary>
    internal string? Blocked(ICredentialSource source, string label, EntryName name, string field, out AgentRules rules, out DecidedRule decided)
    {
        // Blocked reads the rules again on each call; a changed rule takes effect on the next ask.
        rules = Rules();
        // The category comes from the field name, the item's tags and whether that field is
        // protected.
        decided = rules.Decide(label, source.ItemId(name), field, FieldCategories.Of(field, source.Tags(name), source.IsProtected(name, field)));
        return decided.Rule == CategoryRule.Block
            ? $"the rules block {field} of {ApprovalPrompt.Shown(name)} for {(AgentNames.IsNamed(label) ? label : "agents")}"
            : null;
    }

    /// <summary>Environments are the authority's to release; a handler alone refuses them.</summary>
    public ValueTask<EnvReply> ReleaseEnvAsync(EnvRequest request, string connectionId, CancellationToken cancellationToken) =>
        ValueTask.FromResult(new EnvReply(EnvResolved.Refused(request.Project, EnvOutcome.NoSession, null, request.Profile, null),
            "this qualelia process does not release environments"));

    /// <summary>
    /// Nothing to release: this handler keeps no state per connection, and AttachAsync stores the
    /// session id it makes nowhere.
    /// </summary>
    public void Disconnected(string connectionId)
    {
    }

    private static CredentialReply Denied(AuditMethod method, string reason) => new(AuditDecision.Denied, method, reason);

    /// <summary>
    /// A pick choice shows only sanitized text. An item without an id falls back to its entry
    /// handle, and an empty username or URL stays empty.
    /// </summary>
    private ItemCandidate Candidate(AnsweringItem item, string field) => new()
    {
        Name = item.Name,
        Item = _source.ItemId(item.Name) ?? EntryHandle.For(item.Name),
        Title = EntryNameSanitizer.Sanitize(item.Name.Title, EntryNameSanitizer.MaximumLength).Text,
        Group = EntryNameSanitizer.SanitizePath(item.Name.GroupPath).Text,
        Username = item.Username.Length > 0 ? EntryNameSanitizer.Sanitize(item.Username, EntryNameSanitizer.MaximumLength).Text : string.Empty,
        Url = item.Url.Length > 0 ? EntryNameSanitizer.Sanitize(item.Url, 256).Text : string.Empty,
        Protected = _source.RequiresLiveApproval(item.Name),
    };

    /// <summary>
    /// Failures about the ask itself, such as NotFound, Ambiguous, NoSuchField or Empty, fall to
    /// InvalidRequest. Only vault states get their own methods.
    /// </summary>
    private static AuditMethod MethodOf(CredentialFailure failure) => failure switch
    {
        CredentialFailure.VaultLocked => AuditMethod.VaultLocked,
        CredentialFailure.ChangedOnDisk or CredentialFailure.Unsaved => AuditMethod.VaultChanged,
        CredentialFailure.Failed => AuditMethod.Failed,
        _ => AuditMethod.InvalidRequest,
    };

    /// <summary>
    /// The NotFound and Ambiguous texts sanitize the name before echoing it; any unlisted failure
    /// reads as the vault could not be read.
    /// </summary>
    private static string Said(CredentialFailure failure, string what) => failure switch
    {
        CredentialFailure.VaultLocked => "the vault is locked",
        CredentialFailure.NotFound => $"no item is named {EntryNameSanitizer.Sanitize(what, EntryNameSanitizer.MaximumLength).Text}",
        CredentialFailure.Ambiguous => $"several items are named {EntryNameSanitizer.Sanitize(what, EntryNameSanitizer.MaximumLength).Text}",
        CredentialFailure.NoSuchField => $"{what} has no such field",
        CredentialFailure.Empty => $"that field of {what} is empty",
        CredentialFailure.NoCode => $"{what} has no one-time code to give",
        CredentialFailure.TooLarge => $"that field of {what} is too large to hand to an agent",
        CredentialFailure.ChangedOnDisk => "the vault changed on disk; unlock it again",
        CredentialFailure.Unsaved => "the vault has changes that are not saved yet",
        _ => "the vault could not be read",
    };

    /// <summary>
    /// Any answer without its own text, such as one added later, gets the generic wording.
    /// </summary>
    private static string Refused(ApprovalAnswer answer) => answer switch
    {
        ApprovalAnswer.Denied => "the person denied it",
        ApprovalAnswer.TimedOut => "nobody answered in time",
        ApprovalAnswer.Cancelled => "the request was withdrawn",
        ApprovalAnswer.Busy => "this agent already has requests waiting",
        ApprovalAnswer.Cooldown => "the person refused this a moment ago",
        ApprovalAnswer.NoChannel => "nothing can put the question to a person",
        _ => "the question could not be put to the person",
    };
}
