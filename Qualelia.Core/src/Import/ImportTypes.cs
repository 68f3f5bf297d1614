
namespace Qualelia.Core.Import;

/// <summary>
/// One row of the import grid: a source group, how many entries it holds, where it goes and
/// whether it is included.
/// </summary>
public sealed record ImportRow(int Index, string SourceGroup, int EntryCount, string Destination, bool Include, bool IsRootEntries)
{
    /// <summary>
    /// The rerouted form of the destination; null when there is none.
    /// </summary>
    public string Rerouted { get; init; }
}

/// <summary>
/// A placement warning for a row of the import grid. Blocks tells whether it stops the import.
/// </summary>
public sealed record ImportProblem(int Index, string Message, bool Blocks);
