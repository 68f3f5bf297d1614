/*
 * Base of the terminal edits. Each edit names its EditAction, says whether it is complete, and
 * validates itself, using the name and secret checks shared here. Verb and ToString build the
 * displayed command from the action alone, so two actions can show the same verb. TryName and
 * TrySecret always set their error, empty on success, so a subclass can chain them and return
 * whichever reason stopped it.
 */
namespace Qualelia.Core.Editing;

/// <summary>
/// What one <c>qualelia</c> in a terminal asks of the vault: a write that answers
/// <em>you mean this, in this terminal, just now</em> by answering the confirmation — so its ask,
/// shown, is the one the gate holds up.
/// </summary>
public abstract record TerminalEdit
{
	/// <summary>
	/// Drives Verb and so ToString; an action that VerbOf does not map makes both throw.
	/// </summary>
	public abstract EditAction Action { get; }
	/// <summary>Whether everything the edit needs has been given.</summary>
	public abstract bool IsComplete { get; }
	/// <summary>Whether it says one the vault can make at all, and why when it cannot.</summary>
	public abstract bool TryValidate(out string reason);

	/// <summary>
	/// A profile's name, on the same bar the profile block applies to one a person wrote in the
	/// config — the one set of rules.
	/// </summary>
	private protected static bool TryProfile(string environment, out string error) =>
		EnvProfileNames.IsValid(environment, out error);

	/// <summary>
	/// The words of <c>qualelia</c> itself: <c>add</c>, <c>set</c>, <c>rm</c>, <c>rotate</c>,
	/// <c>field rm</c> and the four <c>env</c> operations. Shown in the ask so what is confirmed is
	/// what the person can read.
	/// </summary>
	public string Verb => VerbOf(Action);

	/// <summary>
	/// The words of <c>qualelia</c> itself — static so the hello and the runtime record can name
	/// the same edit the ask showed, from the <see cref="EditAction"/> alone.
	/// </summary>
	/// <exception cref="ArgumentOutOfRangeException">
	/// <paramref name="action"/> is not an action <c>qualelia</c> performs.
	/// </exception>
	public static string VerbOf(EditAction action) => action switch
	{
		EditAction.Add => "add",
		EditAction.Set or EditAction.SetFields => "set",
		EditAction.Remove => "rm",
		EditAction.Rotate => "rotate",
		EditAction.RemoveField => "field rm",
		EditAction.EnvSet => "env set",
		EditAction.EnvRemove => "env rm",
		EditAction.EnvPull => "env pull",
		EditAction.EnvTag => "env tag",
		EditAction.EnvUntag => "env untag",
		_ => throw new ArgumentOutOfRangeException(nameof(action), action, null),
	};

	/// <summary>
	/// Sealed, so derived records cannot generate their own ToString listing names and field
	/// values; every edit prints only its command.
	/// </summary>
	public sealed override string ToString() => "qualelia " + Verb;

	/// <summary>
	/// What any edit that names an item must state before it is offered: not an empty title
	/// (<c>add work/</c>), not a group that is not written as the vault stores it, and not one in
	/// qualelia's own group. The reason is given in <paramref name="error"/>.
	/// </summary>
	private protected static bool TryName(EntryName name, out string error)
	{
		// The tests run in order and the first failure wins; an empty title in a reserved group
		// reports the empty title.
		if (name.Title.Length is 0)
		{
			error = "the item name cannot be empty";
			return false;
		}
		// A group whose normalized form differs is refused rather than rewritten, so what the
		// person confirms is exactly what would be stored.
		if (!string.Equals(WrittenGroup.Normalize(name.GroupPath), name.GroupPath, StringComparison.Ordinal))
		{
			error = "the item's group is not spelled as the vault stores it";
			return false;
		}
		if (ReservedGroups.IsReserved(name.GroupPath))
		{
			// The path goes through the sanitizer, with its two limits, before it is placed in the
			// message.
			error = EntryNameSanitizer.SanitizePath(PathOf(name), 16, EntryNameSanitizer.MaximumLength).Text + " is qualelia's own group; it cannot be written here";
			return false;
		}
		error = string.Empty;
		return true;
	}

	/// <summary>What the secret itself must state before it is offered.</summary>
	private protected static bool TrySecret(NewSecret? secret, out string error)
	{
		// Text, or no secret at all, passes; only a recipe is checked, and its own reason becomes
		// error.
		if (secret?.Recipe is { } recipe && !recipe.TryValidate(out error))
			return false;
		error = string.Empty;
		return true;
	}

	/// <summary>
	/// The vault's written form back: the group and the title.
	/// </summary>
	internal static string PathOf(EntryName name) => name.GroupPath.Length is 0
		? name.Title
		: name.GroupPath + "/" + name.Title;
}
