/*
 * One key's cell in one release stage, as the compare pane shows it: the stage, the cell's state
 * and note from the Core's EnvMatrix, the stages holding the same value, the items the value comes
 * from, and the variable row behind it when the stage holds the key.
 */
using System.Collections.Generic;
using System.Linq;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>One stage's cell of a key row.</summary>
internal sealed record EnvProfileCell(string Profile, EnvCellState State, string Note, IReadOnlyList<string> SameValueAs)
{
    /// <summary>The paths of the items the value comes from.</summary>
    internal IReadOnlyList<string> Sources { get; init; } = [];

    /// <summary>The sanitized titles of <see cref="Sources"/>.</summary>
    internal IReadOnlyList<string> SourceTitles => [.. Sources.Select(source => EntryNameSanitizer.Sanitize(source.Split('/')[^1], EntryNameSanitizer.MaximumLength).Text)];

    /// <summary>The variable the open stage edits, or null when the stage lacks the key.</summary>
    internal EnvVariableRow? Variable { get; init; }

    internal bool IsMissing => State == EnvCellState.Missing;

    /// <summary>Every item the value comes from, in full, for a tooltip.</summary>
    internal string FullSourceNote => Sources.Count == 0 ? string.Empty
        : "From " + string.Join(", ", Sources.Select(source => EntryNameSanitizer.SanitizePath(source).Text));

    /// <summary>What a screen reader hears for this cell.</summary>
    internal string Spoken => State switch
    {
        EnvCellState.Missing => $"{Profile}: no value",
        EnvCellState.Unusable => $"{Profile}: {Note}",
        _ => SameValueAs.Count > 0 ? $"{Profile}: same value as {string.Join(", ", SameValueAs)}" : $"{Profile}: value set",
    };

    /// <summary>The cell of <paramref name="cell"/>, from the Core's matrix.</summary>
    internal static EnvProfileCell Of(EnvCell cell, EnvVariableRow? variable) =>
        new(cell.Profile, cell.State, cell.Problem ?? string.Empty, cell.SameValueAs) { Sources = [.. cell.Sources.Select(source => source.GroupPath.Length == 0 ? source.Title : source.GroupPath + "/" + source.Title)], Variable = variable };
}
