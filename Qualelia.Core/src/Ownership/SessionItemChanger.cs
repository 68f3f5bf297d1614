/*
 * Decides one agent request to set or clear an item's needs-update mark and returns the reply to
 * send. DecideAsync checks the request, the bridge's exposure, the unlocked vault's save state,
 * the item the handle or path resolves to, and the change itself. Changes the policy asks about go
 * to a person through the approval gate; the others take a per-item turn from a shared, locked
 * table that allows one change per minute. Both paths end in one write, through LoggedWrite, that
 * records and saves. A turn is given back unless that write ends with the decision recorded.
 */
using System.Globalization;
using Qualelia.Core.Approval;
using Qualelia.Core.Audit;
using Qualelia.Core.Editing;
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Ownership;

/// <summary>
/// Handles an <c>itemChange</c> frame, which marks an item entry <c>needs-update</c> or takes the
/// mark off, and exactly asks the decision paste asks: the change is checked and nothing
/// is put on screen while it is not, copying the name into the prompt only when all of these hold:
/// the bridge that passed the check has an <c>--expose</c> (at least <c>tag-only</c>), the handle
/// or path in the request names an item that exposure reaches, and the change that item can take is
/// one the policy only asks for. A change the policy lets happen without asking does not change,
/// up to once a minute for each item: a
/// rule-following agent file-locked off its three-way merge opens an item, adds its tag, and saves,
/// 10-15 times a session, and the person does that every time without a prompt. Wrong
/// against an agent's input on that item, the row it was on stops listing it, and that comes back on
/// its own, once the roster syncs again; and the first attempt inside a minute is recorded, the
/// ones after it are refused without being recorded, so the log says '1 tagged, 14 cooldown'
/// instead of a line every minute.
/// </summary>
public sealed class SessionItemChanger {

    /// <summary>
    /// How long one successful tag on an item keeps the next asked for, unasked ones coming back
    /// <c>cooldown</c> in the meantime. A minute is how long an agent spends editing and waiting
    /// for the sync round-trip to show it the result.
    /// </summary>
    private static readonly TimeSpan _tagInterval = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Taken is when the turn began. RefusalRecorded says whether a refusal inside this turn has
    /// already been let into the log.
    /// </summary>
    private readonly record struct TagTurn(DateTimeOffset Taken, bool RefusalRecorded);

    private readonly ApprovalGate _gate;
    /// <summary>
    /// Yields the vault unlocked for this session, or null when none is, which refuses as
    /// VaultLocked.
    /// </summary>
    private readonly Func<SessionLifetime, Vault?> _unlockedFor;
    /// <summary>
    /// Runs an apply delegate against the vault for this session and returns the save's result;
    /// LoggedWrite.Run drives it.
    /// </summary>
    private readonly Func<SessionLifetime, Func<Vault, bool>, Agents.AgentSave> _write;
    /// <summary>
    /// Every time used here comes from this provider: the turn stamps, the time stamped on the
    /// change and the local zone.
    /// </summary>
    private readonly TimeProvider _clock;
    /// <summary>
    /// Optional narration sink; when it is null, nothing is narrated and the decision is unchanged.
    /// </summary>
    private readonly Action<string>? _narrate;
    /// <summary>
    /// Guards _tagTurns, which concurrent DecideAsync calls on different connections share.
    /// </summary>
    private readonly Lock _tagTurnsLock = new();
    /// <summary>
    /// Keyed by item handle, ignoring case, so two handles that differ only in case share one turn.
    /// </summary>
    private readonly Dictionary<string, TagTurn> _tagTurns = new(StringComparer.OrdinalIgnoreCase);

    internal SessionItemChanger(
        ApprovalGate gate,
        Func<SessionLifetime, Vault?> unlockedFor,
        Func<SessionLifetime, Func<Vault, bool>, Agents.AgentSave> write,
        TimeProvider clock,
        Action<string>? narrate) {

        _gate = gate;
        _unlockedFor = unlockedFor;
        _write = write;
        _clock = clock;
        _narrate = narrate;
    }

    /// <summary>
    /// Decides one item change and returns the reply to send. Nothing the frame states
    /// is trusted unchecked: a handle or path that names nothing, a policy that does not allow this
    /// change or allows it only by asking, a locked vault, the answer's window running out, and an
    /// agent allowed one try in a minute on an item that tried again, all refuse.
    /// </summary>
    internal async ValueTask<Decided> DecideAsync(
        ItemChangeRequest request,
        string connectionId,
        SessionLifetime lifetime,
        Func<Decided, bool> record,
        CancellationToken waiting,
        CancellationToken cancellationToken) {

        ItemChange change = default;

        // Check fills change from the request; a non-null problem names the argument and the rule
        // it broke, and these form the refusal text.
        CredentialRequestProblem? problem = ItemChangeRules.Check(request, out change);

        if (problem is not null) {
            return Refused(AuditMethod.InvalidRequest, "the request's " + problem.Argument + " " + problem.Rule);
        }

        // A successful TryCreate leaves exposure non-null, which the later exposure! relies on.
        if (!EntryExposure.TryCreate(request.Exposure, out EntryExposure? exposure, out string? badExposure)) {
            return Refused(AuditMethod.Failed, "this bridge's --expose is not usable");
        }

        Vault? vault = _unlockedFor(lifetime);

        // Nothing below runs without a vault, so each later step can use it directly.
        if (vault is null) {
            return Refused(AuditMethod.VaultLocked, "no vault is unlocked");
        }

        // The same save state reading the edit checks first, so a vault holding another program's
        // change or one of this one's own that was never saved is not overwritten by it.
        switch (vault.SaveState().Status) {
            // Any status not listed here lets the change go on.
            case VaultSaveStatus.ChangedOnDisk:
                return Refused(AuditMethod.VaultChanged, "another program changed the vault since it was opened here, so nothing is changed until it is reloaded");
            case VaultSaveStatus.Unsaved:
                return Refused(AuditMethod.VaultChanged, "the vault holds a change that is not saved yet");
            case VaultSaveStatus.Unreadable:
                return Refused(AuditMethod.Failed, "the vault's file could not be read to compare");
        }

        // The source reads the vault already fetched above, so resolving cannot land on a
        // different vault.
        VaultCredentialSource source = new VaultCredentialSource(() => vault, _clock);

        if (!source.TryResolve(request.Entry, out EntryName? entry, out CredentialFailure failure)) {
            // Any failure not named here, including values added later, refuses as VaultChanged.
            return failure switch {
                CredentialFailure.Ambiguous => Refused(AuditMethod.InvalidRequest, "more than one item answers to that path; name the item by its handle"),
                CredentialFailure.VaultLocked => Refused(AuditMethod.VaultLocked, "no vault is unlocked"),
                CredentialFailure.NotFound => Refused(AuditMethod.OutOfScope, "no item answers to that handle or path"),
                _ => Refused(AuditMethod.VaultChanged, "the vault could not be read as its file holds it"),
            };
        }

        // The exposure's own rule on the item as it is. The same check the agent's paste proposals
        // go through: a tag-only reach sees an item by its environment variables, which is
        // not the listing, so it is not something it can mark.
        ExposureReach reach = exposure!.Reach(entry!, vault.Tags(entry!) ?? []);
        // Item tags that come back null are passed as an empty list, so an untagged item is judged
        // by the exposure's other rules.
        if (reach == ExposureReach.None) {
            return Refused(AuditMethod.OutOfScope, "the item is outside what this agent can see through this bridge");
        }
        if (reach == ExposureReach.ProjectFields) {
            return Refused(AuditMethod.OutOfScope, "this agent reaches the item through an environment tag, which shows it only the item's environment variables and lets it change nothing");
        }

        // The one zone is passed to Check, Apply and MinuteAfter, so the checked change, the
        // stamped change and the cooldown text share it.
        TimeZoneInfo zone = _clock.LocalTimeZone;

        ItemChangeCheck check;

        try {
            check = ItemChanges.Check(vault, entry!, change, request.ClientLabel, zone);
        } catch (VaultException exception) {
            // The vault's exception message is handed to the agent as the refusal reason.
            return Refused(AuditMethod.InvalidRequest, exception.Message);
        }

        // The path is found before the refusal check, so every refusal from here on names the item
        // it is about.
        string? where = TerminalEdit.PathOf(entry!);

        // A check with no refusal but no item still refuses, with fallback text.
        if (check.Refusal is not null || check.Item is null) {
            return Refused(AuditMethod.InvalidRequest, check.Refusal ?? "no item answers to that name", where);
        }

        Decided made;
        string says;

        // Asks picks the branch. Asking goes through the gate under a key that joins a fixed
        // prefix and the item handle, so every ask about one item shares a key. The unasked branch
        // goes through the minute turn.
        if (change.Asks) {
            // The same phrase made and given back as the decision paste's.
            ItemChangePrompt prompt = ItemChangePrompt.For(request.ClientName, request.ClientLabel, check.Item, change, request.Reason) with {
                Created = check.Created,
            };

            // One prompt per item at a time: queued agents do not multiply the pop-ups.
            ApprovalAnswer answer = await _gate.AskAsync(
                "change\0" + EntryHandle.For(check.Item),
                prompt,
                cancellationToken,
                ApprovalGate.Asker(request.ClientLabel, connectionId)).ConfigureAwait(false);

            // The wait may outlast the session or the caller. This runs before the answer is read,
            // so even an approval is withdrawn here.
            if (!lifetime.IsLive || waiting.IsCancellationRequested) {
                return Withdrawn(lifetime, where, check.Item.Uuid);
            }

            // Every answer except ApprovedOnce refuses. The default arm covers any value not
            // listed, and the audit method comes from ApprovalAnswers.ToAuditMethod, not from the
            // text.
            if (answer != ApprovalAnswer.ApprovedOnce) {
                string text = answer switch {
                    ApprovalAnswer.Denied => "a person did not allow the change",
                    ApprovalAnswer.Cooldown => "a change to the same item was refused a moment ago",
                    ApprovalAnswer.TimedOut => "nobody answered inside the window",
                    ApprovalAnswer.Busy => "another prompt was already waiting for an answer",
                    ApprovalAnswer.Cancelled => "the agent gave up before anybody answered",
                    ApprovalAnswer.NoChannel => "there was nowhere to ask a person",
                    _ => "asking a person went wrong",
                };

                _narrate?.Invoke($"did not {prompt.Says} for {prompt.Client}: {text}");

                // Denied, timed out and busy all record.
                return Refused(ApprovalAnswers.ToAuditMethod(answer), text, where, check.Item.Uuid);
            }

            // Kept for the narration in Make, which reports success or failure in the same words.
            says = prompt.Says + " for " + prompt.Client;

            // The granted decision has Recorded false. Only a successful Make returns it with
            // Recorded true.
            made = new Decided(new ItemChangeReply(AuditDecision.Granted, AuditMethod.Prompt, "a person allowed it: " + prompt.Says) {
                Item = where,
            }, Resolved: where, Item: check.Item.Uuid);
        } else {
            // A change the policy lets happen without asking, which is the one kind so far:
            // the handle or path resolving to exactly one item
            // is as sure of what is changed as the paste asking names by typing its handle, and the
            // agent's file lock is not held through the person's answer, so a rule-following agent can
            // add its tag inside the watcher's hold window and overwrite what a prompt had changed by
            // the time the person clicked.
            // The schedule is taken before anything is committed and given back if the change does
            // not happen, so a refusal or the agent's own input cannot cost the first one its turn.
            if (!TryTakeTagTurn(EntryHandle.For(check.Item), out DateTimeOffset nextAt, out bool recordIt)) {
                // For example, a turn taken at 14:02:30 gives nextAt 14:03:30, which MinuteAfter
                // rounds up, so the reply says to try again after 14:04.
                string text = "needs-update on " + where + " changed less than a minute ago; try again after " + MinuteAfter(nextAt, zone);

                // recordIt is true only for the first refusal inside a turn, so only that one is
                // narrated.
                if (recordIt) {
                    _narrate?.Invoke($"did not change {where} for {request.ClientLabel ?? request.ClientName}: {text}");
                }

                // Recorded once per minute per item, the first attempt inside the minute, so a loop
                // collapses to one line in the log instead of fifteen.
                return Refused(AuditMethod.Cooldown, text, where, check.Item.Uuid) with {
                    Unrecorded = !recordIt,
                };
            }

            // Built only for its Entry and Client display text, so the unasked wording names the
            // item and agent the way the prompt path does.
            ApprovalPrompt said = ApprovalPrompt.For(request.ClientName, check.Item, "password", request.Reason, request.ClientLabel);
            string verb = change.Kind == ItemChangeKind.MarkNeedsUpdate ? "Tag" : "Untag";

            // Gives Make's narration the same shape as the prompt path, with unasked marking that
            // no person was involved.
            says = $"{verb} {said.Entry} needs-update for {said.Client}, unasked";

            made = new Decided(new ItemChangeReply(AuditDecision.Granted, AuditMethod.Allowed, $"an agent may do this without asking: {verb} {said.Entry} needs-update") {
                Item = where,
            }, Resolved: where, Item: check.Item.Uuid);
        }

        // The prompt and the save are one thing: the vault is written only after a person answered
        // asking it, and here that is the person the caller reached through this bridge.
        // 'record' makes their line first; a failed write records 'failed'.
        try {
            // made is set to Make's result before the finally runs. If Make throws, made keeps the
            // unrecorded granted decision, so the turn is still given back.
            return made = Make();
        } finally {
            // The schedule is kept only once the mark change happened: a refused item
            // shares the turn it was refused with, for everyone asking what is wrong to know
            // the same time, and a soft-error in the middle may be retried at once. Edit is not
            // scheduled at all, because what it did is known only after it frees the vault.
            if (!change.Asks && made?.Recorded != true) {
                // Only the unasked path took a turn, so only it gives one back. Prompted changes
                // leave the table alone.
                GiveBackTagTurn(EntryHandle.For(check.Item));
            }
        }

        // Checks the item again the moment the prompt has answered before what it named is changed,
        // like the save handler checks its edits again before anything is written.
        Decided Make() {
            // Checked again after any wait: a cancelled call, or a false from
            // lifetime.TryCommitAfter on the waiting token, withdraws before the vault is touched.
            if (cancellationToken.IsCancellationRequested || !lifetime.TryCommitAfter(waiting)) {
                return Withdrawn(lifetime, where, check.Item!.Uuid);
            }

            // Captured for the one failure NOT recorded as 'changed': the item named by its path or a
            // handle that answers elsewhere by now. Captured rather than remade inside the untouch
            // delegate so the used-list line and the refused reply always agree.
            string? late = null;

            // The apply delegate reports success only when ItemChanges.Apply returns null; any
            // other value is kept in late as the reason. The record delegate hands over the
            // granted made from before Make, not the reply Make returns.
            LoggedWrite.Outcome written = LoggedWrite.Run(_write,
                lifetime,
                open => (late = ItemChanges.Apply(open, change, request.ClientLabel, check, _clock.GetUtcNow(), zone)) is null,
                () => record(made));

            // Opens each failure text so the agent learns how far the change got before it
            // stopped.
            string need = change.Asks ? "a person allowed the change" : "the change was checked";

            // Late means the apply delegate refused on the vault as opened for writing. The reason
            // stored in late is the one the refusal shows.
            if (written.Late) {
                return Refused(AuditMethod.VaultChanged, need + ", and then: " + late, where, check.Item!.Uuid);
            }

            // When the log line could not be written, nothing was changed, and the refusal is
            // Failed.
            if (written.Unrecorded) {
                _narrate?.Invoke("did not " + says + ": the audit log could not be written, so nothing was changed");

                // 'failed' is the line that means "the caller can retry": a write error is transient
                // and the agent's own file lock holds the vault mid-tag.
                return Refused(AuditMethod.Failed, "the audit log could not be written, so nothing was changed", where, check.Item!.Uuid);
            }

            // The save failed, so the method comes from the save result and the text says whether
            // the log line had already been written.
            if (!written.Made) {
                _narrate?.Invoke("did not " + says + ": " + written.Saved.Reason);

                string gone = written.Recorded
                    ? "the change was recorded and then not saved, so it was not made"
                    : need + ", and the vault was not saved";

                return Refused(SessionEditor.MethodOf(written.Saved), gone + ": " + written.Saved.Reason, where, check.Item!.Uuid);
            }

            _narrate?.Invoke(says + ": done");

            // Recorded true is what tells the finally to keep the turn, so the next unasked change
            // on this item within the minute hits the cooldown.
            return made with {
                Recorded = true,
            };
        }
    }

    /// <summary>
    /// The item's turn to be changed, and whether the asking agent has yet to be recorded as
    /// having been refused this same minute. A turn held past its lapse time is
    /// released here.
    /// </summary>
    private bool TryTakeTagTurn(string item, out DateTimeOffset until, out bool recordsRefusal) {
        // Read once, outside the lock, so pruning and the new stamp share one instant.
        DateTimeOffset now = _clock.GetUtcNow();

        using (_tagTurnsLock.EnterScope()) {
            // Drops every lapsed turn, not only this item's, so the table holds only live turns. A
            // turn counts as lapsed at exactly one minute: taken at 14:00:00, it is free again at
            // 14:01:00.
            foreach ((string key, TagTurn turn) in _tagTurns) {
                if (turn.Taken + _tagInterval <= now) {
                    _tagTurns.Remove(key);
                }
            }

            // An item with a live turn is refused. until is when that turn lapses, and the first
            // refusal gets recordsRefusal true, after which the stored turn is marked so later
            // ones get false.
            if (_tagTurns.TryGetValue(item, out TagTurn prior)) {
                until = prior.Taken + _tagInterval;
                recordsRefusal = !prior.RefusalRecorded;
                _tagTurns[item] = _tagTurns[item] with { RefusalRecorded = true };

                return false;
            }

            // A fresh turn starts with no refusal recorded, so the first refusal inside it is
            // logged.
            _tagTurns[item] = new TagTurn(now, false);

            // until is only a value to return here, since the caller reads nextAt only after a
            // refusal.
            until = now;
            recordsRefusal = false;

            return true;
        }
    }

    /// <summary>Gives back a turn taken for a change that did not happen.</summary>
    private void GiveBackTagTurn(string item) {
        using (_tagTurnsLock.EnterScope()) {
            // Removes the item's turn whatever its age; an item with no turn is left as it was.
            _tagTurns.Remove(item);
        }
    }

    /// <summary>
    /// The local time of day a cooldown runs out, to the minute, for a refused reply to say which
    /// is reachable. Rounded up, so a reply taken a second either side of the moment
    /// the minute ends does not name a time a breath too soon to ask again.
    /// </summary>
    private static string MinuteAfter(DateTimeOffset until, TimeZoneInfo zone) {
        // Turns the UTC instant into the zone's wall time, keeping that zone's offset for the
        // whole-minute value below.
        DateTimeOffset local = TimeZoneInfo.ConvertTime(until, zone);
        DateTimeOffset wholeMinute = new(local.Year, local.Month, local.Day, local.Hour, local.Minute, 0, local.Offset);

        // Rounds up to the next minute when there are seconds: 14:03:20 gives 14:04, while exactly
        // 14:03:00 stays 14:03. The invariant culture keeps the HH:mm digits the same on any
        // machine.
        return (wholeMinute < local ? wholeMinute.AddMinutes(1) : wholeMinute)
            .ToString("HH:mm", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The refusal for an item change that could not be given, distinguishing a vault the person
    /// locked from a session withdrawn for another reason.
    /// </summary>
    private static Decided Withdrawn(SessionLifetime lifetime, string? resolved, string? item) => !lifetime.IsLive
        ? SessionItemChanger.Refused(AuditMethod.VaultLocked, "the vault was locked before this was changed", where: resolved, item: item)
        : SessionItemChanger.Refused(AuditMethod.VaultChanged, lifetime.WithdrawnBecause + " before this was changed", where: resolved, item: item);

    /// <summary>
    /// Every refusal is Denied with the given method and reason. where and item go on the Decided,
    /// not on the reply.
    /// </summary>
    private static Decided Refused(AuditMethod method, string reason, string? where = null, string? item = null)
        => new(new ItemChangeReply(AuditDecision.Denied, method, reason), where, item);

    /// <summary>
    /// One answer to sending an item change, for the program to write the line from.
    /// </summary>
    internal sealed record Decided(ItemChangeReply Reply, string? Resolved = null, string? Item = null) {
        /// <summary>
        /// Whether the decision was written to the used-items log, so any failure after the prompt
        /// can refuse as <c>failed</c> rather than leaving that record missing.
        /// </summary>
        public bool Recorded { get; init; }

        /// <summary>
        /// Whether the line about this reply in the used-items log is not to be written at all. A
        /// refusal that comes out of minute-old bookkeeping and not out of anything from the person
        /// sits on the item someone's tag is mid-save on, so recording it takes the index and the
        /// file away from that change.
        /// </summary>
        public bool Unrecorded { get; init; }
    }
}
