/*
 * Builds the prompt shown before an agent writes several fields in one request. SetPrompt.For
 * sanitises the reason, the client and the label itself, then turns each entry and field pair into
 * a SetPromptField through Shown, keeping the order given. The prompt's EntryWasAltered is worked
 * out on each read from its fields, so one altered entry flags the whole prompt and an empty list
 * flags nothing. An unset ItemTitle on a field falls back to the text after the last slash of its
 * entry.
 */
using Qualelia.Core.Ipc;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Qualelia.Core.Approval;

/// <summary>
/// One field a <see cref="SetPrompt"/> names, with the entry it goes in as the person sees it.
/// </summary>
public sealed record SetPromptField(string Entry, string Field, bool EntryWasAltered)
{
	/// <summary>
	/// The entry this field goes in, as the person sees it: its path with every segment that could open a
	/// second tag in a terminal rewritten to read as itself. What the person repeats is this, not the raw
	/// path, so an entry named with an ANSI sequence is not shown naming a different entry.
	/// </summary>
	public string Entry { get; init; } = Entry;

	/// <summary>The field it names, made safe the same way the title it goes with is.</summary>
	public string Field { get; init; } = Field;

	/// <summary>Whether the entry cannot be trusted to be what it appears to be.</summary>
	public bool EntryWasAltered { get; init; } = EntryWasAltered;

	/// <summary>
	/// The item's title alone. When none was given, the last segment of <see cref="Entry"/>.
	/// </summary>
	public string ItemTitle { get => field ?? Entry[(Entry.LastIndexOf('/') + 1)..]; init; } = null!;
}

/// <summary>
/// What the person is asked to read when an agent wants several of an entry's fields written at once, and
/// the agent's reason for asking.
/// </summary>
/// <remarks>
/// What it will be written to is <see cref="Fields"/>, every one of it, because a reason consenting to one
/// field would not say what it consented to in any other.
/// </remarks>
public sealed record SetPrompt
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

	/// <summary>The fields being asked for, in the order given.</summary>
	public required IReadOnlyList<SetPromptField> Fields { get; init; }

	/// <summary>
	/// The reason the agent has to say about why this write is asked for, already sanitised and confined to
	/// display layout.
	/// </summary>
	public required string Reason { get; init; } = null!;

	/// <summary>Whether the reason was cut short to fit the prompt.</summary>
	public required bool ReasonWasTruncated { get; init; }

	/// <summary>
	/// Whether the person should not trust this reason alone because sanitising changed it.
	/// </summary>
	public required bool ReasonWasAltered { get; init; }

	/// <summary>Whether any of the fields name an entry that cannot be trusted to be what it appears.</summary>
	public bool EntryWasAltered => Fields.Any(shown => shown.EntryWasAltered);

	/// <summary>Asks the person whether the named batch write may continue.</summary>
	/// <param name="client">The client process name recorded for the request.</param>
	/// <param name="clientLabel">The person's own name for <paramref name="client"/>, when one is set.</param>
	/// <param name="fields">The entry and field pairs, in the order given.</param>
	/// <param name="reason">Why the agent says the save is asked for.</param>
	/// <exception cref="ArgumentNullException"><paramref name="fields"/> or <paramref name="reason"/> is <see langword="null"/>.</exception>
	public static SetPrompt For(
		string client,
		string? clientLabel,
		IEnumerable<(EntryName Entry, string Field)> fields,
		string reason)
	{
		// Only fields and reason are required; a null or empty client or label takes the defaults
		// below.
		ArgumentNullException.ThrowIfNull(fields);
		ArgumentNullException.ThrowIfNull(reason);

		// The reason is limited to 400 characters. ReasonWasTruncated below compares the raw
		// length, so a reason of 401 characters is reported as cut and one of exactly 400 is not.
		var sanitized = EntryNameSanitizer.SanitizeProse(reason, ApprovalPrompt.ReasonLength);
		// The length pattern also matches null, so a null or empty client shows as "an unnamed
		// agent", and a null or empty label becomes null rather than an empty name.
		var safeClient = client is { Length: > 0 } ? EntryNameSanitizer.Sanitize(client, 64).Text : "an unnamed agent";
		var safeClientLabel = clientLabel is { Length: > 0 } ? EntryNameSanitizer.Sanitize(clientLabel, 64).Text : null;

		// Identity is made from the sanitised client and label, never from the raw ones. Fields is
		// copied into a list here, so the sequence given is read once and later changes to it do
		// not reach the prompt.
		return new SetPrompt
		{
			Client = safeClient,
			Label = safeClientLabel,
			Identity = RequesterIdentity.Current(safeClient, safeClientLabel),
			Fields = [.. fields.Select(field => Shown(field.Entry, field.Field))],
			Reason = sanitized.Text,
			ReasonWasTruncated = reason.Length > ApprovalPrompt.ReasonLength,
			ReasonWasAltered = sanitized.WasAltered,
		};
	}

	// The entry is shown in its display form and the field is sanitized; the title is taken from the
	// entry's own title and sanitized apart from the path.
	private static SetPromptField Shown(EntryName entry, string field)
	{
		// Display gives both the text the person repeats and whether the entry was changed to make
		// it; both go into the field record.
		var display = ApprovalPrompt.Display(entry);

		// The field name gets the same 128 limit as in SavePrompt. Because ItemTitle is set here,
		// fields built by Shown never use the path-slicing fallback.
		return new SetPromptField(display.Text, EntryNameSanitizer.Sanitize(field, EntryNameSanitizer.MaximumLength).Text, display.WasAltered)
		{
			ItemTitle = EntryNameSanitizer.Sanitize(entry.Title, EntryNameSanitizer.MaximumLength).Text,
		};
	}
}
