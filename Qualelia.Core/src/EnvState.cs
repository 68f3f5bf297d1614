// State of `env status` and `env diff`, which deliberately report live disagreement
namespace Qualelia.Core;

/// <summary>
/// A cell records one profile's state and any problem. Like Sources, it reports names and states
/// rather than values.
/// </summary>
public sealed record EnvCell(string Profile, EnvCellState State, string? Problem,
    IReadOnlyList<string> SameValueAs)
{
    // Entries satisfying the selection when everyone agrees, one otherwise.
    // Values are never part of a state, so this is the whole disclosure surface.
    public IReadOnlyList<EntryName> Sources { get; init; } = Array.Empty<EntryName>();
}

/// <summary>
/// A row groups the cells reported for one key across the compared profiles.
/// </summary>
public sealed record EnvMatrixRow(string Key, IReadOnlyList<EnvCell> Cells);
