/*
 * Describes a new entry typed in a terminal. It is complete once a password is named, and valid
 * when the name passes the shared test and the vault's creatable test and any recipe validates.
 */
namespace Qualelia.Core.Editing;

/// <summary>
/// <c>qualelia add &lt;group&gt;/&lt;title&gt;</c> — a new item, with whichever of a username, a
/// url, notes and a password share a line with its title.
/// </summary>
public sealed record AddItem(
	EntryName Name,
	string? Username,
	string? Url,
	string? Notes,
	NewSecret? Password) : TerminalEdit
{
	public override EditAction Action => EditAction.Add;

	/// <summary>
	/// A creation that names no password is not complete (see <see cref="Vault.IsCreatable"/> for
	/// what it must state besides).
	/// </summary>
	public override bool IsComplete => Password is not null;

	public override bool TryValidate(out string reason)
	{
		// The spelling test runs first, so a badly written group is reported before anything the
		// vault's own test would say.
		if (!TryName(Name, out reason))
			return false;
		if (!Vault.IsCreatable(Name, out reason))
			return false;
		return TrySecret(Password, out reason);
	}
}
