namespace Qualelia.Core.Import;

/// <summary>
/// The import grid's working state: which groups are imported and where they land.
/// </summary>
public sealed record ImportPlan(IReadOnlyList<ImportRow> Rows, string Into)
{
}
