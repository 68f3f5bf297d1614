/*
 * Decides a terminal tool's request to add, change or delete a vault entry and turns every ending
 * into an EditReply carrying a decision, an audit method and a reason. DecideAsync works down a
 * fixed order: it validates the edit, refuses a locked or out-of-step vault, builds the edit and
 * its preview at one fixed moment, and then waits on the approval gate. After the answer it checks
 * again that the session is still live and not withdrawn. It then hands the apply step and the
 * grant record to LoggedWrite.Run together. The static helpers build denials and map save outcomes
 * to audit methods.
 */
using Qualelia.Core.Agents;
using Qualelia.Core.Audit;
using Qualelia.Core.Approval;
using Qualelia.Core.Editing;
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Ownership;

// How a session answers `qualelia add`, `update` and `delete`.
//
// Writing has to say more than reading does. The edit is made against the vault
// exactly as it was seen, and a save that found the vault changed since is
// refused. So the vault is gone over three times: when the request arrives,
// when a person answers, and once more when the answer is back, where
// `LoggedWrite.Run` makes the check, the write and the record one step.
public sealed class SessionEditor
{
    private readonly ApprovalGate _gate;
    /// <summary>
    /// Returns the session's vault, or null when it is locked. DecideAsync treats null as a locked
    /// vault.
    /// </summary>
    private readonly Func<SessionLifetime, Vault> _unlockedFor;
    /// <summary>
    /// Handed on untouched to LoggedWrite.Run along with the apply callback. The AgentSave it
    /// yields is what MethodOf later reads through written.Saved.
    /// </summary>
    private readonly Func<SessionLifetime, Func<Vault, bool>, AgentSave> _write;
    private readonly TimeProvider _clock;
    /// <summary>
    /// Every call goes through ?., so a null narrator just silences the progress lines.
    /// </summary>
    private readonly Action<string> _narrate;

    // Called once, with the outcome, when an edit is written and recorded.
    // It is not called when nothing was written, nor when the write did not
    // land, because in neither case did anything change.
    private readonly Action<EditDone> _edited;

    internal SessionEditor(ApprovalGate gate, Func<SessionLifetime, Vault> unlockedFor,
        Func<SessionLifetime, Func<Vault, bool>, AgentSave> write, TimeProvider clock,
        Action<string> narrate, Action<EditDone> edited)
    {
        _gate = gate;
        _unlockedFor = unlockedFor;
        _write = write;
        _clock = clock;
        _narrate = narrate;
        _edited = edited;
    }

    /// <summary>
    /// The waiting token is checked after the prompt and decides TryCommitAfter. The
    /// cancellationToken cancels the prompt itself. record is called only from inside
    /// LoggedWrite.Run, with the grant reply.
    /// </summary>
    internal async ValueTask<EditReply> DecideAsync(EditRequest request, SessionLifetime lifetime,
        Func<EditReply, bool> record, CancellationToken waiting, CancellationToken cancellationToken)
    {
        var edit = request.Edit;
        // A failed TryValidate gives its own reason. An edit that validates but is not complete
        // has an empty whyNot, so it gets the fallback text instead. Both cases are marked
        // Invalid.
        if (!edit.TryValidate(out var whyNot) || !edit.IsComplete)
        {
            return Refused(AuditMethod.InvalidRequest,
                whyNot.Length > 0 ? whyNot : "the edit is missing a value it writes", EditRefusalKind.Invalid);
        }

        // Looked up only once the edit is known to be well formed, so a malformed request is
        // refused as invalid even when the vault is locked.
        var vault = _unlockedFor(lifetime);
        if (vault is null)
        {
            return Refused(AuditMethod.VaultLocked, "the vault is locked");
        }

        // A vault that another program changed, that holds a change not saved
        // yet, or whose file cannot be read is not written to.
        switch (vault.SaveState().Status)
        {
            case VaultSaveStatus.ChangedOnDisk:
                return Refused(AuditMethod.VaultChanged,
                    "another program changed the vault since it was opened here; reload it there first, then try again");
            case VaultSaveStatus.Unsaved:
                return Refused(AuditMethod.VaultChanged,
                    "the vault holds a change that is not saved yet; try again once it is");
            case VaultSaveStatus.Unreadable:
                return Refused(AuditMethod.Failed, "the vault's file could not be read to compare");
        }

        // One moment for both the check and the write.
        var scene = new EditScene(_clock.GetUtcNow());

        TerminalEdit made;
        EditCheck check;
        try
        {
            // Only VaultException and ArgumentException are turned into a Conflict refusal here.
            // Any other exception escapes DecideAsync.
            made = TerminalEdits.Generate(edit);
            check = TerminalEdits.Check(vault, made, scene);
        }
        catch (Exception ex) when (ex is VaultException or ArgumentException)
        {
            return Refused(AuditMethod.InvalidRequest, ex.Message, EditRefusalKind.Conflict);
        }

        if (check.Refusal is { } refusal)
        {
            return Refused(AuditMethod.InvalidRequest, Said(refusal), refusal.Kind);
        }

        // Nothing has moved. Say so, and do not offer a prompt that has nothing
        // to decide.
        if (check.Unchanged is { } done)
        {
            return new EditReply(AuditDecision.Denied, AuditMethod.Unchanged,
                "the vault already holds this; nothing was written")
            {
                Done = done
            };
        }

        // Check is relied on to fill Preview whenever it sets neither Refusal nor Unchanged.
        var preview = check.Preview!;

        var prompt = TerminalEditPrompt.For(edit, preview);
        var key = new List<string> { ApprovalGate.AskedForMore };
        var answer = await _gate.AskAsync(key, prompt, cancellationToken).ConfigureAwait(false);

        // The session can be locked or withdrawn while the prompt is open. This test runs before
        // the answer is read, so even a yes is dropped and reported through Withdrawn.
        if (!lifetime.IsLive || waiting.IsCancellationRequested)
        {
            return Withdrawn(lifetime);
        }

        // Anything short of yes ends the edit without writing, so the person's
        // answer is what the writing program gets - not an "access failed".
        if (!answer.Releases())
        {
            // Any answer value not listed falls to the last arm, which reports that nobody was
            // asked.
            var why = answer switch
            {
                ApprovalAnswer.Denied => "a person refused this change",
                ApprovalAnswer.Cooldown => _gate.CoolingDown("make the change where the vault is unlocked"),
                ApprovalAnswer.TimedOut => "nobody answered inside the window",
                ApprovalAnswer.Busy => "another prompt is waiting for an answer; try again once it is answered",
                ApprovalAnswer.Cancelled => "the request was withdrawn before anybody answered",
                _ => "the prompt could not be shown, so nobody was asked",
            };

            _narrate?.Invoke($"did not change {prompt.Item}: {why}");
            return Refused(answer.ToAuditMethod(), why);
        }

        // A cancellation that arrives after a yes still stops the edit before anything is written.
        if (cancellationToken.IsCancellationRequested)
        {
            return Refused(AuditMethod.Cancelled,
                "the request was withdrawn before anything was written");
        }

        // A false result goes to Withdrawn, which reports a lock if the session is no longer live,
        // and otherwise the reason the lifetime gives.
        if (!lifetime.TryCommitAfter(waiting))
        {
            return Withdrawn(lifetime);
        }

        // The last look: the check, the write and the record run as one step.
        EditResult result = null!;
        // result starts as null and is set only inside the callback, so it stays null if the
        // callback never runs. That is why every later read uses ?.
        var written = LoggedWrite.Run(_write, lifetime,
            open =>
            {
                // The edit is applied with the same scene and preview the person approved. The
                // callback reports true only when Done is set and its outcome is something other
                // than Unchanged.
                var applied = (result = TerminalEdits.Apply(open, made, scene, preview)).Done;
                return applied is not null && applied.Outcome != EditOutcome.Unchanged;
            },
            () => record(new EditReply(AuditDecision.Granted, AuditMethod.Prompt,
                "a person allowed it, and the vault holds it")));

        // A refusal from Apply means the vault moved between the prompt and the write. It is
        // reported as VaultChanged, with the refusal's kind kept.
        var refused = result?.Refusal;
        if (refused is not null)
        {
            return Refused(AuditMethod.VaultChanged,
                "a person allowed it, and then: " + Said(refused), refused.Kind);
        }

        // The audit log failing wins over every outcome below it.
        if (written.Unrecorded)
        {
            _narrate?.Invoke($"did not change {prompt.Item}: the audit log could not be written, so nothing was changed");
            return Refused(AuditMethod.Failed, "the audit log could not be written, so nothing was changed");
        }

        // The vault came to hold this change while a person was asked, so this
        // write saved nothing. Say so, so the caller does not go and make the
        // same change again.
        if (written.Late && result?.Done is { Outcome: EditOutcome.Unchanged } already)
        {
            return new EditReply(AuditDecision.Denied, AuditMethod.Unchanged,
                "the vault came to hold this while a person was asked; nothing was written")
            {
                Done = already
            };
        }

        // The vault was not saved. The edit was not allowed in full, because
        // the change did not stay made - the next open would say nothing had
        // happened.
        if (!written.Made || result?.Done is not { } saved)
        {
            _narrate?.Invoke($"did not change {prompt.Item}: {written.Saved.Reason}");
            return Refused(MethodOf(written.Saved),
                (written.Recorded
                    ? "a person allowed it, and it was recorded and then not saved, so it was not made"
                    : "a person allowed it, and the vault was not saved") + ": " + written.Saved.Reason);
        }

        _narrate?.Invoke($"changed {prompt.Item} for qualelia {edit.Verb}");
        // Reached only when the vault was saved and Done is set, matching the rule on _edited.
        _edited?.Invoke(saved);

        // The only reply built with Recorded set to true.
        return new EditReply(AuditDecision.Granted, AuditMethod.Prompt,
            "a person allowed it, and the vault holds it")
        {
            Done = saved,
            Recorded = true,
        };
    }

    // Why an edit ended before it was saved: the session is no longer live,
    // or it was withdrawn for the reason it gives.
    private static EditReply Withdrawn(SessionLifetime lifetime) => !lifetime.IsLive
        ? Refused(AuditMethod.VaultLocked, "the vault was locked before this was saved")
        : Refused(AuditMethod.VaultChanged, lifetime.WithdrawnBecause + " before this was saved");

    // Puts the vault back to a checkpoint. A no-op when there is nothing to
    // put back to.
    internal static void TakeBack(Vault vault, VaultCheckpoint checkpoint)
    {
        // Either argument being null makes this return at once.
        if (vault is null || checkpoint is null)
        {
            return;
        }

        try
        {
            // Only ObjectDisposedException is swallowed. Any other failure from Restore reaches
            // the caller.
            vault.Restore(checkpoint);
        }
        catch (ObjectDisposedException)
        {
            // It is no longer there to be put back, so there is nothing to do.
        }
    }

    // The reason a caller reads, followed by what it can do instead when there
    // is anything.
    internal static string Said(EditRefusal refusal) => refusal.Then.Count == 0
        ? refusal.Reason
        : refusal.Reason + ". " + string.Join(" ", refusal.Then);

    /// <summary>
    /// For example, a Locked outcome gives VaultLocked and ChangedOnDisk gives VaultChanged. Every
    /// other outcome, success included, gives Failed.
    /// </summary>
    internal static AuditMethod MethodOf(AgentSave saved) => saved.Outcome switch
    {
        AgentSaveOutcome.Locked => AuditMethod.VaultLocked,
        AgentSaveOutcome.ChangedOnDisk => AuditMethod.VaultChanged,
        _ => AuditMethod.Failed,
    };

    /// <summary>
    /// Every reply built here is Denied. Refusal stays null unless a kind is passed, as with the
    /// lock and gate refusals above.
    /// </summary>
    private static EditReply Refused(AuditMethod method, string reason,
        EditRefusalKind? refusal = null) => new(AuditDecision.Denied, method, reason)
        {
            Refusal = refusal
        };
}
