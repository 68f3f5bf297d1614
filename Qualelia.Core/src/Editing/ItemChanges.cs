/*
 * Decides and applies one change to an existing vault entry, in two calls that share the rules.
 * Check resolves the name to a uuid and refuses per kind of change: Trash off, tag already present
 * or absent, or a delete by an agent the vault does not record as the item's creator. Apply takes
 * the check the person was shown and re-resolves its uuid. It refuses unless group and title still
 * match exactly, then runs Check again on the current vault, and only then writes. Check must
 * therefore run before the prompt, and its result must reach Apply unchanged.
 */
using Qualelia.Core.Approval;

namespace Qualelia.Core.Editing;

/// <summary>
/// Applies an <see cref="ItemChange"/> to the open vault — the one place where changing an existing
/// item is decided.
/// </summary>
public static class ItemChanges
{
	/// <summary>
	/// The control ahead of the approval prompt: whether <paramref name="name"/> is a real item and
	/// the change <em>would</em> be accepted by <see cref="Apply"/>.
	/// </summary>
	/// <param name="agent">
	/// The agent the change would act for — only <see cref="ItemChangeKind.Delete"/> reads it,
	/// against the agent the vault records as the item's creator.
	/// </param>
	/// <param name="zone">
	/// The render's zone — the one in which the creation date is read; <see cref="Apply"/> checks
	/// in the same one.
	/// </param>
	public static ItemChangeCheck Check(Vault vault, EntryName name, ItemChange change, string agent,
		TimeZoneInfo zone)
	{
		ArgumentNullException.ThrowIfNull(vault);
		ArgumentNullException.ThrowIfNull(name);
		ArgumentNullException.ThrowIfNull(zone);

		// Resolves the name to the entry's uuid; the uuid, not the name, is what Apply later uses
		// to find the same item again.
		var uuid = vault.EntryUuid(name);
		if (uuid is null)
			return new ItemChangeCheck { Refusal = "no item answers to that name" };
		// From here on the name carries the uuid, so the tag and creator lookups and the returned
		// Item all point at this one entry.
		var item = name with { Uuid = uuid };
		// Kinds without a case here, MarkExpired among them, pass on the name check alone.
		switch (change.Kind)
		{
			case ItemChangeKind.MoveToTrash:
				if (!vault.RecyclesDeletedEntries)
					return new ItemChangeCheck { Refusal = "this vault's Trash is off, so moving the item there would delete it for good" };
				break;
			case ItemChangeKind.MarkNeedsUpdate:
				// A missing tag list counts as untagged: marking passes, and clearing below is
				// refused.
				if (vault.Tags(item)?.Contains("needs-update", StringComparer.Ordinal) is true)
					return new ItemChangeCheck { Refusal = "the item is already tagged needs-update" };
				break;
			case ItemChangeKind.ClearNeedsUpdate:
				if (vault.Tags(item)?.Contains("needs-update", StringComparer.Ordinal) is not true)
					return new ItemChangeCheck { Refusal = "the item is not tagged needs-update" };
				break;
			case ItemChangeKind.Delete:
				// An agent deletes for good only an item it created itself.
				if (!Agents.AgentNames.IsNamed(agent) || vault.AgentThatCreated(item) != agent)
					return new ItemChangeCheck { Refusal = "an agent deletes for good only an item it created itself through a save the person approved, and this item is not one" };
				// Relative to the zone the render is in; the times themselves stay instants.
				var created = vault.ReadTimes(item)?.Created;
				// Only Delete returns its creation date, read as a day in zone; for example, an
				// instant at 23:30 UTC read in a zone two hours ahead gives the following day. A
				// vault with no creation time gives null.
				return new ItemChangeCheck
				{
					Item = item,
					Created = created is { } at ? DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(at, zone).DateTime) : null,
				};
		}
		// Reached by every kind that passed its test, except Delete, which returned above.
		return new ItemChangeCheck { Item = item };
	}

	/// <summary>
	/// Applies <paramref name="change"/> to the item <paramref name="shown"/>. The item is first
	/// checked to be the one shown and the change to be one <see cref="Check"/> accepts; the change
	/// is refused rather than performed should either say otherwise.
	/// </summary>
	/// <returns>
	/// <em>null</em> when the change was made, the refusal when it was not — including there not
	/// being an entry of that name.
	/// </returns>
	/// <param name="change">An expiry's date is taken as the start of that day in <paramref name="zone"/>.</param>
	/// <param name="agent">The agent the change acts for.</param>
	/// <param name="shown">
	/// Must name the item under that name — <see cref="Check"/>'s figures — and not be moved,
	/// renamed or deleted since. Nothing is applied to a different item.
	/// </param>
	/// <param name="now">The expiry set when the change names no date.</param>
	/// <param name="zone">
	/// The zone the creation date and an expiry's date are read in.
	/// </param>
	public static string? Apply(Vault vault, ItemChange change, string agent, ItemChangeCheck shown,
		DateTimeOffset now, TimeZoneInfo zone)
	{
		ArgumentNullException.ThrowIfNull(vault);
		ArgumentNullException.ThrowIfNull(shown);
		ArgumentNullException.ThrowIfNull(zone);
		var expected = shown.Item;
		// Only a check that resolved an item carries a uuid, so a refused check leaves current
		// null and is turned away just below.
		var current = expected is { Uuid: { } uuid }
			? vault.EntryNameOf(uuid)
			: null;
		// Group and title are compared ordinally, so even a rename that only changes case counts
		// as a different item.
		if (current is null
			|| !string.Equals(current.GroupPath, expected!.GroupPath, StringComparison.Ordinal)
			|| !string.Equals(current.Title, expected.Title, StringComparison.Ordinal))
			return "the item was moved, renamed or deleted while you were asked; nothing was changed";
		// The same check, now authoritative: what it would accept here is what the writes
		// themselves would.
		var gate = Check(vault, expected, change, agent, zone);
		// The re-run may refuse where the shown check did not, for example when the tag was added
		// meanwhile or the Trash was turned off.
		if (gate.Refusal is { } refusal)
			return refusal;
		if (change.Kind == ItemChangeKind.Delete && gate.Created != shown.Created)
			return "the item was replaced while you were asked; nothing was changed";
		// Each write reports success as a bool. MoveToTrash counts only if the vault recycled
		// rather than deleting outright, MarkExpired falls back to now when no day is named, and
		// an unlisted kind is false.
		var done = change.Kind switch
		{
			ItemChangeKind.MoveToTrash => vault.RemoveEntry(expected) == DeletionOutcome.Recycled,
			ItemChangeKind.MarkExpired => vault.SetExpiry(expected, change.Expires is { } day ? StartOf(day, zone) : now),
			ItemChangeKind.MarkNeedsUpdate => vault.AddTag(expected, "needs-update"),
			ItemChangeKind.ClearNeedsUpdate => vault.RemoveTags(expected, ["needs-update"]),
			ItemChangeKind.Delete => vault.DeleteForGood(expected),
			_ => false,
		};
		// A write that fails comes back as a refusal string, not an exception, so callers handle
		// it the same way as a refused check.
		return done ? null : "the vault did not take the change";
	}

	/// <summary>The first instant of <paramref name="day"/> in <paramref name="zone"/>.</summary>
	private static DateTimeOffset StartOf(DateOnly day, TimeZoneInfo zone)
	{
		// midnight has no offset of its own, so GetUtcOffset reads it as wall-clock time in zone;
		// in a zone one hour ahead of UTC it becomes 00:00+01:00 on that day.
		var midnight = day.ToDateTime(TimeOnly.MinValue);
		return new DateTimeOffset(midnight, zone.GetUtcOffset(midnight));
	}
}
