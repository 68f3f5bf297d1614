/*
 * Which entries were used lately, as the list's rows show it: an entry in use now, used within
 * the last day (recent), or idle. Used records a use by the entry's uuid (or its path when it has
 * none); Use reads an entry's state back against the clock.
 */
using Qualelia.Core;
using Qualelia.Core.Activity;

namespace Qualelia.App.ViewModels;

/// <summary>The map of recent entry use the rows take their emphasis from.</summary>
internal sealed class EntryActivity(TimeProvider clock)
{
    private static readonly TimeSpan _recent = TimeSpan.FromDays(1);
    private readonly Dictionary<string, (DateTimeOffset When, bool InUse)> _used = new(StringComparer.Ordinal);

    /// <summary>Notes that <paramref name="item"/> was used now, and whether it still is.</summary>
    internal void Used(EntryName item, bool stillInUse = false) =>
        _used[KeyOf(item, sharesName: false)] = (clock.GetUtcNow(), stillInUse);

    /// <summary>Where <paramref name="item"/> stands; an entry that shares its name is told by uuid and path together.</summary>
    internal EntryUse Use(EntryName item, bool sharesName)
    {
        if (!_used.TryGetValue(KeyOf(item, sharesName), out var use) && !_used.TryGetValue(KeyOf(item, false), out use))
            return new EntryUse(EntryUseState.Idle, null);
        var state = use.InUse ? EntryUseState.InUse
            : clock.GetUtcNow() - use.When < _recent ? EntryUseState.Recent : EntryUseState.Idle;
        return new EntryUse(state, use.When);
    }

    private static string KeyOf(EntryName item, bool sharesName) =>
        item.Uuid is { } uuid ? (sharesName ? uuid + "/" + item.GroupPath + "/" + item.Title : uuid) : item.GroupPath + "/" + item.Title;
}
