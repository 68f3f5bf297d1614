/*
 * Every destination once, in rail order: the places first, numbered from 1 for their View-menu
 * chords, then the screens under Settings, which are reached from there and have no number.
 */
using Qualelia.App.Resources;

namespace Qualelia.App.Navigation;

/// <summary>The shell's destinations, and how each is reached.</summary>
internal static class Destinations
{
    /// <summary>Every destination, places first.</summary>
    internal static IReadOnlyList<Destination> All { get; } =
    [
        new(DestinationKind.Entries, () => Strings.Items, "inbox", InSidebar: true),
        new(DestinationKind.EnvSets, () => Strings.Environments, "braces", InSidebar: true),
        new(DestinationKind.AgentActivity, () => Strings.Agents, "bot"),
        new(DestinationKind.Log, () => Strings.Activity, "history"),
        new(DestinationKind.Recommendations, () => Strings.Security, "shield"),
        new(DestinationKind.Trash, () => Strings.Trash, "trash", InSidebar: true),
        new(DestinationKind.Settings, () => Strings.Settings, "list-filter", OwnsHeader: true),
        new(DestinationKind.Sharing, () => Strings.ShareLinks, "link", Parent: DestinationKind.Settings),
        new(DestinationKind.Tokens, () => Strings.ScopedTokens, "key", Parent: DestinationKind.Settings),
        new(DestinationKind.Diagnostics, () => Strings.Diagnostics, "info", Parent: DestinationKind.Settings),
    ];

    /// <summary>The top-level places, in rail order.</summary>
    internal static IReadOnlyList<Destination> Places { get; } = [.. All.Where(destination => destination.IsPlace)];

    /// <summary>The destination of this kind.</summary>
    internal static Destination Of(DestinationKind kind) => All.First(destination => destination.Kind == kind);

    /// <summary>A place's number for its chord, from 1; 0 for a destination that is not a place.</summary>
    internal static int ShortcutOf(Destination destination)
    {
        for (var i = 0; i < Places.Count; i++)
            if (Places[i].Kind == destination.Kind)
                return i + 1;
        return 0;
    }
}
