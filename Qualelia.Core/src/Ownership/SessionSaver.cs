/*
 * Carries one agent's save request through a fixed order: checks, a person's prompt, then a logged
 * write. The request's form, the bridge's exposure, whether a vault is unlocked, the vault's save
 * state and the named place are all checked first, so a request refused there never reaches a
 * person. After the prompt the session is checked twice, and the second check goes through
 * TryCommitAfter with the waiting token taken when the save began. The change and its audit record
 * then go through LoggedWrite.Run. Every exit returns a SaveReply whose method tells which step
 * stopped it.
 */
using System.Threading;
using System.Threading.Tasks;
using Qualelia.Core.Agents;
using Qualelia.Core.Approval;
using Qualelia.Core.Audit;
using Qualelia.Core.Editing;
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Ownership;

/// <summary>
/// Saves a value an agent asked for to the vault a person has unlocked.
///
/// A save needs a person. They allow it at a prompt that names the program asking and
/// the place. They also enter the value there, where the agent cannot see it. The
/// agent is told whether the vault now holds the value, never what it is.
///
/// The unlocked vault and the write arrive as delegates, so this is checked without a
/// displayed session.
/// </summary>
public sealed class SessionSaver
{
	private readonly ApprovalGate _gate;
	/// <summary>
	/// Returns the vault unlocked for the given session, or null when there is none.
	/// </summary>
	private readonly Func<SessionLifetime, Vault?> _unlockedFor;
	/// <summary>
	/// Handed unchanged to LoggedWrite.Run, which makes the write against the session's vault.
	/// </summary>
	private readonly Func<SessionLifetime, Func<Vault, bool>, AgentSave> _write;
	/// <summary>
	/// Read once per request to stamp the EditScene.
	/// </summary>
	private readonly TimeProvider _clock;
	/// <summary>
	/// Optional; every use is null-conditional, so without it nothing is narrated.
	/// </summary>
	private readonly Action<string>? _narrate;

	internal SessionSaver(
		ApprovalGate gate,
		Func<SessionLifetime, Vault?> unlockedFor,
		Func<SessionLifetime, Func<Vault, bool>, AgentSave> write,
		TimeProvider clock,
		Action<string>? narrate) {
		_gate = gate;
		_unlockedFor = unlockedFor;
		_write = write;
		_clock = clock;
		_narrate = narrate;
	}

	/// <summary>
	/// Decides one agent's save request.
	///
	/// Several things are checked before anything is asked of a person: the request
	/// itself, the bridge's exposure, whether a vault is unlocked, and the state of its
	/// file. The session must still hold after the prompt. If it ended or was withdrawn
	/// while a person answered, nothing is saved.
	/// </summary>
	/// <param name="record">
	/// Records the decision in the audit log, inside the write. If it cannot be
	/// recorded, the change is not made.
	/// </param>
	/// <param name="waiting">The session's waiting token as it was when the save began.</param>
	/// <param name="cancellationToken">The agent that asked has left.</param>
	internal async ValueTask<SaveReply> DecideAsync(
		SaveRequest request,
		string connectionId,
		SessionLifetime lifetime,
		Func<SaveReply, bool> record,
		CancellationToken waiting,
		CancellationToken cancellationToken) {
		// The request's form is checked before anything else.
		CredentialRequestProblem? problem = SaveRequestRules.Check(request);
		if (problem is not null) {
			// Every refusal goes through Refused, so it carries a Denied decision and no Where.
			return Refused(AuditMethod.InvalidRequest, $"the request's {problem.Argument} {problem.Rule}");
		}

		// The exposure a bridge was started with is made out before anything can be asked.
		if (!EntryExposure.TryCreate(request.Exposure, out EntryExposure? exposure, out string? exposureProblem)) {
			// The agent gets only a fixed reason, not the text TryCreate gave back.
			return Refused(AuditMethod.Failed, "this bridge's --expose is not usable");
		}

		Vault? unlocked = _unlockedFor(lifetime);

		// Only an unlocked vault is saved to: locked, nothing holds anything.
		if (unlocked is null) {
			return Refused(AuditMethod.VaultLocked, "no vault is unlocked");
		}

		// A save is refused in three cases: another program changed the vault's file,
		// the file could not be read, or the vault holds changes that are not saved yet.
		switch (unlocked.SaveState().Status) {
			case VaultSaveStatus.Unreadable:
				return Refused(AuditMethod.Failed, "the vault's file could not be read to compare");
			case VaultSaveStatus.ChangedOnDisk:
				return Refused(
					AuditMethod.VaultChanged,
					"another program changed the vault since it was opened here, so nothing is saved until it is reloaded");
			case VaultSaveStatus.Unsaved:
				return Refused(
					AuditMethod.VaultChanged,
					"the vault holds a change that is not saved yet");
			default:
				// Any other status lets the save go on.
				break;
		}

		// The scene is stamped once and used by both Check and the later Apply, so both see the
		// same time.
		var scene = new EditScene(_clock.GetUtcNow());
		SaveCheck check;
		try {
			check = ValueSaves.Check(unlocked, request, scene);
		} catch (VaultException exception) {
			// A request the vault cannot resolve is refused as invalid.
			return Refused(AuditMethod.InvalidRequest, exception.Message);
		}

		// The pattern binds refused only when Check returned a refusal.
		if (check.Refusal is { } refused) {
			return Refused(AuditMethod.InvalidRequest, SessionEditor.Said(refused));
		}

		EntryName? holder = check.Holder;

		// A place outside what this bridge exposes is refused before the prompt.
		if (holder is null || !EntryExposure.Permits(exposure!.Reach(holder, check.HolderTags), request.Named)) {
			return Refused(AuditMethod.OutOfScope, "the place is outside what this agent can see through this bridge");
		}

		// The prompt shows a project by the name it was given, and an entry by its path.
		string shown = request.ForProject ? request.Where : TerminalEdit.PathOf(holder);
		var prompt = SavePrompt.For(request.ClientName, request.ClientLabel, shown, request.Named, request.Reason) with {
			ForProject = request.ForProject,
			Creates = check.Creates,
			Replaces = check.Replaces,
		};

		// The key names the place and the field, so requests to save to the same
		// location share it.
		SaveAnswer answer = await _gate.AskSavingAsync(
			$"save\0{shown}\0{request.Named}",
			prompt,
			cancellationToken,
			ApprovalGate.Asker(request.ClientLabel, connectionId)).ConfigureAwait(false);

		// The session ended or was withdrawn while a person was deciding: nothing is saved.
		if (!lifetime.IsLive || waiting.IsCancellationRequested) {
			return Withdrawn(lifetime);
		}

		// An approval with an empty value is also refused. ApprovedOnce has no arm of its own in
		// the switch, so it falls to the last arm and is reported as asking having gone wrong.
		if (answer.Answer != ApprovalAnswer.ApprovedOnce || string.IsNullOrEmpty(answer.Value)) {
			string because = answer.Answer switch {
				ApprovalAnswer.Denied => "a person did not save a value there",
				ApprovalAnswer.Cooldown => "the same request was refused a moment ago",
				ApprovalAnswer.TimedOut => "nobody answered inside the window",
				ApprovalAnswer.Busy => "another prompt was already waiting for an answer",
				ApprovalAnswer.Cancelled => "the agent gave up before anybody answered",
				ApprovalAnswer.NoChannel => "there was nowhere to ask a person to enter a value",
				_ => "asking a person went wrong",
			};

			_narrate?.Invoke($"saved nothing at {prompt.Where} for {prompt.Client}: {because}");
			// The audit method comes from the answer itself, for example TimedOut or Busy, rather
			// than from a fixed value.
			return Refused(ApprovalAnswers.ToAuditMethod(answer.Answer), because);
		}

		// Checked again, this time under the session's lock, together with whether the agent left
		// after the person answered; either way the reply comes from Withdrawn.
		if (cancellationToken.IsCancellationRequested || !lifetime.TryCommitAfter(waiting)) {
			return Withdrawn(lifetime);
		}

		string value = answer.Value;

		// The change and its audit record are made together: if nothing can be
		// recorded, the change is not made.
		EditResult? result = null;
		// Built before the write, so the audit record and the returned reply describe the same
		// grant.
		var made = new SaveReply(AuditDecision.Granted, AuditMethod.Prompt,
			"a person entered a value and the vault holds it; the agent was not given it")
		{
			Where = shown,
		};

		// The apply lambda stores Apply's EditResult in result and reports success only when Done
		// is set; the record delegate is given the prepared grant.
		LoggedWrite.Outcome done = LoggedWrite.Run(
			_write,
			lifetime,
			open => (result = ValueSaves.Apply(open, request, check, value, scene)).Done is not null,
			() => record(made));

		// A save that ran late is refused when the vault no longer allows the change.
		if (done.Late && result?.Refusal is { } changed) {
			return Refused(
				AuditMethod.VaultChanged,
				$"a person entered a value, and then: {SessionEditor.Said(changed)}");
		}

		// A failed audit write is reported before any other failure.
		if (done.Unrecorded) {
			_narrate?.Invoke($"saved nothing at {prompt.Where}: the audit log could not be written, so nothing was changed");
			return Refused(AuditMethod.Failed, "the audit log could not be written, so nothing was changed");
		}

		if (!done.Made) {
			_narrate?.Invoke($"saved nothing at {prompt.Where}: {done.Saved.Reason}");
			// Recorded tells whether the audit record was written before the save failed, and
			// picks the wording.
			string why = done.Recorded
				? "a person entered a value, and it was recorded and then not saved, so it was not made"
				: "a person entered a value, and the vault was not saved";
			// The audit method comes from SessionEditor.MethodOf for the save's outcome.
			return Refused(SessionEditor.MethodOf(done.Saved), $"{why}: {done.Saved.Reason}");
		}

		_narrate?.Invoke($"saved {prompt.Field} at {prompt.Where} for {prompt.Client}; the agent was not given it");

		// The success reply is the prepared grant, now marked Recorded.
		return made with { Recorded = true };
	}

	/// <summary>
	/// IsLive tells a lock apart from a withdrawal; for a session that is still live,
	/// WithdrawnBecause names which cause it was.
	/// </summary>
	private static SaveReply Withdrawn(SessionLifetime lifetime) => !lifetime.IsLive
		? Refused(AuditMethod.VaultLocked, "the vault was locked before this was saved")
		: Refused(AuditMethod.VaultChanged, $"{lifetime.WithdrawnBecause} before this was saved");

	/// <summary>
	/// Every refusal in this class is built here, always with a Denied decision.
	/// </summary>
	private static SaveReply Refused(AuditMethod method, string reason) =>
		new(AuditDecision.Denied, method, reason);
}
