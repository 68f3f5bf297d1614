/*
 * Describes a sidebar destination by kind, a lazily read title, an icon and an optional parent.
 * Its derived flags mark top-level places and which destinations offer a way back.
 */
using System;

namespace Qualelia.App.Navigation;

/// <summary>One of the places the sidebar sends the user.</summary>
/// <remarks>
/// <para><see cref="Says"/> is a provider rather than a string, so the title is read when it is
/// needed.</para>
/// <para><see cref="Parent"/> is the structural back edge; a destination without one is a top-level
/// place.</para>
/// </remarks>
internal sealed record Destination(
    DestinationKind Kind,
    Func<string> Says,
    string Icon,
    bool OwnsHeader = false,
    DestinationKind? Parent = null,
    bool InSidebar = false)
{
    /// <summary>
    /// Calls Says on every read, so the title always reflects what the provider returns at that
    /// moment.
    /// </summary>
    internal string Title => Says();

    /// <summary>
    /// Computed by Destinations.ShortcutOf on each read rather than stored in the record.
    /// </summary>
    internal int Shortcut => Destinations.ShortcutOf(this);

    /// <summary>A destination without a parent — a top-level place.</summary>
    internal bool IsPlace => Parent is null;

    /// <summary>Only a destination that has a parent and is not in the sidebar offers a way back.</summary>
    internal bool HasBack => !IsPlace && !InSidebar;
}
