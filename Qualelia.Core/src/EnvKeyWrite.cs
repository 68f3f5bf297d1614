/*
 * Describes one key write and compares records by value, including the project memberships element
 * by element.
 */
namespace Qualelia.Core;

/// <summary>What a key write did: the key, how it changed, and the entry and field it was written to.</summary>
public sealed record EnvKeyWrite(string Key, EnvWriteChange Change, EntryName Entry, string Field)
{
    /// <summary>The project memberships the write also concerns.</summary>
    public IReadOnlyList<ProjectMembership> AlsoIn { get; init; } = [];

    /// <summary>Compares the projects by their sequence rather than by reference.</summary>
    public bool Equals(EnvKeyWrite? other) =>
        other is not null
        && string.Equals(Key, other.Key, StringComparison.Ordinal)
        && Change == other.Change
        && Entry == other.Entry
        && string.Equals(Field, other.Field, StringComparison.Ordinal)
        && AlsoIn.SequenceEqual(other.AlsoIn);

    /// <summary>
    /// Hashing only the count of AlsoIn keeps equal records hashing alike, since equal sequences
    /// always have equal counts; records that differ only in membership contents collide.
    /// </summary>
    public override int GetHashCode() =>
        HashCode.Combine(Key, Change, Entry, Field, AlsoIn.Count);
}
