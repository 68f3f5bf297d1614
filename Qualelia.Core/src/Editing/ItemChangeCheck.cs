namespace Qualelia.Core.Editing;

/// <summary>
/// The facts a tray change shows beside its buttons, read once when the entry is selected: the
/// creation date in the zone it is applied in, because the check that the item is still the one
/// shown reads the same date and the same zone.
/// </summary>
public sealed record ItemChangeCheck
{
	/// <summary>
	/// Why the change <em>cannot</em> be applied, exactly as <see cref="ItemChanges.Apply"/> would
	/// refuse it; its buttons stay unable to act while this is set. What it says is what the person
	/// is told, and <c>null</c> where the vault writes are understood.
	/// </summary>
	public string? Refusal { get; init; }
	/// <summary>
	/// Not <c>null</c> only where the change can have effect: with a refusal there is no item to
	/// act on.
	/// </summary>
	public EntryName? Item { get; init; }
	public DateOnly? Created { get; init; }
}
