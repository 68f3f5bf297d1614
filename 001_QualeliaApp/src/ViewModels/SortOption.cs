/*
 * The ways a list can be ordered, and one sort menu choice: its icon, label, the words a screen
 * reader says, and the order it picks.
 */
namespace Qualelia.App.ViewModels;

/// <summary>How a list of items is ordered.</summary>
internal enum SortOrder
{
    Title,
    Modified,
    Username,
}

/// <summary>One choice of the sort menu.</summary>
internal sealed record SortOption(string Icon, string Label, SortOrder Order)
{
    internal string SpokenLabel => "Sort by " + Label.ToLowerInvariant();

    internal static IReadOnlyList<SortOption> All { get; } =
    [
        new("list-filter", "Title", SortOrder.Title),
        new("clock", "Last changed", SortOrder.Modified),
        new("users", "Username", SortOrder.Username),
    ];
}

/// <summary>A heading between rows of the list, as the list's row template draws it.</summary>
internal sealed record RowSection(string Heading);
