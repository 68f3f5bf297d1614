namespace Qualelia.Core.Import;

/// <summary>
/// A neutral, read-only view of one group in a loaded source's group tree.
/// </summary>
/// <param name="Name">The group's own name, for display.</param>
/// <param name="Titles">The titles of the group's entries.</param>
/// <param name="Children">Sub-groups, recursively.</param>
internal sealed record ImportNode(string Id, string Name, IReadOnlyList<string> Titles, IReadOnlyList<ImportNode> Children, bool IsRecycleBin);

/// <summary>
/// One source group, the scope it is imported with, and its destination.
/// </summary>
internal sealed record ImportPiece(string SourceId, ImportScope Scope, string Destination);
