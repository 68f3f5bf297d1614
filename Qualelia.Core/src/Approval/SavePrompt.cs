/*
 * Builds the prompt shown before an agent writes one field of a vault entry, and records the
 * person's answer. SavePrompt.For checks its arguments and passes the client, the parsed entry
 * name, the field, the reason and the label to ApprovalPrompt.For. It then copies the shown forms
 * from that result, sanitising the field itself. When Identity or ItemTitle is never set, each
 * read derives it again from Client or Where: for Where "work/github" the title is the text after
 * the last slash, "github", and a Where with no slash gives itself whole. SaveAnswer carries the
 * value, but its ToString names only the answer.
 */
using System.Diagnostics.CodeAnalysis;
using Qualelia.Core.Agents;

namespace Qualelia.Core.Approval;

/// <summary>
/// What the person is asked to read before they allow an agent's reason to create or replace an item's
/// field.
/// </summary>
/// <remarks>
/// <para>
/// This states what the field <i>is</i>, not the value given for it. What matters to the person is where it
/// will be and what is being asked of it; the value is not something the agent knows, and for a passkey the
/// value given is platform data that means nothing to read aloud.
/// </para>
/// <para>
/// The reason is not a label on a form. It is everything the agent has to say about why this write is asked
/// for.
/// </para>
/// </remarks>
public sealed record SavePrompt
{
	/// <summary>The agent's own readable name for itself. It allows nothing by naming its client.</summary>
	public required string Client { get; init; } = null!;

	/// <summary>The person's friendly name for this client, if they have given it one.</summary>
	public string? Label { get; init; }

	/// <summary>
	/// The authority reported by the local server when it accepted this prompt's agent identity. When none
	/// was given, one made from <see cref="Client"/> alone.
	/// </summary>
	public RequesterIdentity Identity { get => field ?? new RequesterIdentity(Client, null, false); init; } = null!;

	/// <summary>
	/// The item's title alone. When none was given, the last segment of <see cref="Where"/>.
	/// </summary>
	public string ItemTitle { get => field ?? Where[(Where.LastIndexOf('/') + 1)..]; init; } = null!;

	/// <summary>The entry the value will be written to, as the agent named it.</summary>
	public required string Where { get; init; } = null!;

	/// <summary>The existing field, or the field an agent created, that will receive the value.</summary>
	public required string Field { get; init; } = null!;

	/// <summary>
	/// Whether the field belongs to the entry's project.
	/// </summary>
	public bool ForProject { get; init; }

	/// <summary>
	/// The reason the agent has to say about why this write is asked for, already sanitised and confined to
	/// display layout.
	/// </summary>
	public required string Reason { get; init; } = null!;

	/// <summary>Whether the reason was cut short to fit the prompt.</summary>
	public bool ReasonWasTruncated { get; init; }

	/// <summary>
	/// Whether the person should not trust what is shown alone because sanitising changed the entry, the
	/// field or the reason.
	/// </summary>
	public bool WasAltered { get; init; }

	/// <summary>
	/// Whether the item did not exist when the prompt was shown, so this save creates it.
	/// </summary>
	/// <remarks>
	/// Set while the prompt is on screen, never built from the item itself: by the time the answer arrives
	/// the person may have changed what the item is, and the prompt has to keep saying what it said.
	/// </remarks>
	public bool Creates { get; init; }

	/// <summary>
	/// Whether <see cref="Field"/> is one the item already has, so this save replaces a value rather than
	/// adding to them.
	/// </summary>
	public bool Replaces { get; init; }

	/// <summary>Asks the person whether an item's field may be created or replaced with an agent-supplied value.</summary>
	/// <param name="client">The client process name recorded for the request.</param>
	/// <param name="label">The person's own name for <paramref name="client"/>, when one is set.</param>
	/// <param name="where">The entry path or title under which the item will be addressed.</param>
	/// <param name="field">The field that will receive the value.</param>
	/// <param name="reason">Why the agent says the save is asked for.</param>
	/// <exception cref="ArgumentNullException"><paramref name="where"/>, <paramref name="field"/> or <paramref name="reason"/> is <see langword="null"/>.</exception>
	public static SavePrompt For(string client, string? label, string where, string field, string reason)
	{
		// Only where, field and reason are checked here; client and label are not checked and are
		// handed on as given.
		ArgumentNullException.ThrowIfNull(where);
		ArgumentNullException.ThrowIfNull(field);
		ArgumentNullException.ThrowIfNull(reason);

		// The safe form is the only thing this prompt will ever show for the item, so every detail is
		// taken from it.
		var prompt = ApprovalPrompt.For(client, EntryName.Parse(where), field, reason, label);
		// The field is sanitised apart from the entry, with a limit of 128, which is the same call
		// and limit that SetPrompt applies to each of its fields.
		var sanitized = EntryNameSanitizer.Sanitize(field, EntryNameSanitizer.MaximumLength);

		// ForProject, Creates and Replaces are never set here, so every prompt this builds has
		// them false. WasAltered is true if sanitising changed any one of the entry, the reason or
		// the field, so a single altered part warns about the whole prompt. Identity is copied
		// from the approval prompt, so the getter's fallback to Client applies only when that
		// copied identity is null.
		return new SavePrompt
		{
			Client = prompt.Client,
			Label = prompt.Label,
			Identity = prompt.Identity,
			Where = prompt.Entry,
			ItemTitle = prompt.ItemTitle,
			Field = sanitized.Text,
			Reason = prompt.Reason,
			ReasonWasTruncated = prompt.ReasonWasTruncated,
			WasAltered = prompt.EntryWasAltered || prompt.ReasonWasAltered || sanitized.WasAltered,
		};
	}
}

/// <summary>The person's answer to a <see cref="SavePrompt"/>.</summary>
public readonly record struct SaveAnswer(ApprovalAnswer Answer, string? Value)
{
	/// <summary>Nobody could be asked. This write is refused.</summary>
	public static SaveAnswer NoChannel { get; } = new(ApprovalAnswer.NoChannel, null);

	/// <summary>Names the answer alone, never the value.</summary>
	public override string ToString() => Answer.ToString();
}
