/*
 * What a merge of two copies of one vault reconciled: entries both sides changed (the newer is
 * current, the other in its history), entries kept against a deletion, groups both renamed, and
 * whether the open copy held anything the other file lacked.
 */
namespace Qualelia.Core;

/// <summary>An entry both copies changed since they parted.</summary>
/// <param name="Item">The entry.</param>
/// <param name="OpenCopyCurrent">True when the open copy's version stayed current.</param>
public sealed record MergeConflict(EntryName Item, bool OpenCopyCurrent);

/// <summary>An entry one copy deleted after the other changed it, kept with that change.</summary>
public sealed record MergeKept(EntryName Item, bool DeletedInFile, bool Recycled);

/// <summary>A group both copies renamed; <see cref="LostName"/> is the name not kept.</summary>
public sealed record MergeRenamedGroup(string GroupPath, string LostName);

/// <summary>What a merge reconciled.</summary>
public sealed record VaultMergeReport(
    bool TookFromOpenCopy,
    IReadOnlyList<EntryName> Combined,
    IReadOnlyList<MergeConflict> Conflicts,
    IReadOnlyList<MergeKept> Kept,
    IReadOnlyList<MergeRenamedGroup> RenamedGroups)
{
    /// <summary>Entries the other file brought in or changed.</summary>
    public IReadOnlyList<EntryName> Taken { get; init; } = [];
}
