/*
 * Describes writes into named fields of one existing item, validated together: one to
 * MaximumFields fields, each name writable and given only once, and a single protection setting
 * for all. Plain reads only the first field, which stands for all of them once TryValidate has
 * held every other field to the same setting.
 */
using System.Linq;

namespace Qualelia.Core.Editing;

/// <summary>
/// <c>qualelia set --field</c> — values written into named fields of an existing item.
/// </summary>
/// <remarks>
/// A sibling of <see cref="SetPassword"/> rather than a shape in the one type <c>add</c> and
/// <c>set</c> share.
/// </remarks>
public sealed record SetFields(EntryName Name, IReadOnlyList<FieldWrite> Fields) : TerminalEdit
{
	/// <summary>The most fields one command may set.</summary>
	public const int MaximumFields = 64;

	public override EditAction Action => EditAction.SetFields;

	/// <summary>
	/// Complete once every field has a value.
	/// </summary>
	public override bool IsComplete => Fields.All(write => write.Value is not null);

	/// <summary>
	/// Whether the fields are written unprotected. A mixed protection is <em>refused with the
	/// reason</em> by <see cref="TryValidate"/>.
	/// </summary>
	public bool Plain => Fields is [{ Protect: false }, ..];

	public override bool TryValidate(out string reason)
	{
		if (!TryName(Name, out reason))
			return false;
		// Zero fields is refused as well as too many; an empty list would otherwise pass the loop
		// untouched.
		if (Fields.Count is > MaximumFields or 0)
		{
			reason = $"give between 1 and {MaximumFields} fields";
			return false;
		}
		// Ordinal, so names that differ only in case count as different fields.
		var seen = new HashSet<string>(StringComparer.Ordinal);
		foreach (var write in Fields)
		{
			if (!FieldNameRules.IsWritable(write.Name, out reason))
				return false;
			// A repeat would say two different things about one field — so it is said rather
			// than guessed at
			if (!seen.Add(write.Name))
			{
				reason = "--field '" + write.Name + "' is given twice";
				return false;
			}
			// Each field's Protect must not be true and must equal the first field's: all false or
			// all unset passes, while unset beside false is refused at the first field that
			// differs.
			if (write.Protect is true || write.Protect != Fields[0].Protect)
			{
				reason = "a new field is protected unless --plain, which applies to every field given";
				return false;
			}
		}
		return true;
	}
}
