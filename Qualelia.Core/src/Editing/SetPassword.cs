/*
 * Describes a new password for an existing item; validation looks only at the name's spelling and
 * at any recipe.
 */
namespace Qualelia.Core.Editing;

/// <summary>
/// <c>qualelia set</c> — a new password for an existing item. Setting fields is
/// <see cref="SetFields"/>, a different edit to apply.
/// </summary>
public sealed record SetPassword(EntryName Name, NewSecret? Password) : TerminalEdit
{
	public override EditAction Action => EditAction.Set;

	/// <summary>
	/// An edit with no password is not complete.
	/// </summary>
	public override bool IsComplete => Password is not null;

	/// <summary>
	/// Unlike AddItem, the vault's creatable test is not run, since the item is meant to exist
	/// already.
	/// </summary>
	public override bool TryValidate(out string reason)
	{
		if (!TryName(Name, out reason))
			return false;
		return TrySecret(Password, out reason);
	}
}
