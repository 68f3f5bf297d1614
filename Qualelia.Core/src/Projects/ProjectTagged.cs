/*
 * Pairs a vault item with the project tags it carries, compared by item and ordered tags.
 */
namespace Qualelia.Core.Projects;

/// An item and the project tags it carries, which is what deleting or renaming a project needs to say about an item that is staying put. Two of these are equal only when the tags are in the same order.
public sealed record ProjectTagged(EntryName Entry, IReadOnlyList<string> Tags) : IEquatable<ProjectTagged>
{
    public bool Equals(ProjectTagged? other) => other is not null && Entry == other.Entry && Tags.SequenceEqual(other.Tags, StringComparer.Ordinal);

    /// <summary>
    /// Hashing only the tag count keeps equal values hashing alike.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Entry, Tags.Count);
}
