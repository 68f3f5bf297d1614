/*
 * Identifies a vault entry by folder path and title alone. Equality and hashing ignore Uuid, and a
 * name comes either from an existing entry or from a printed path split at its last slash.
 */
namespace Qualelia.Core;

/// <summary>
/// An entry's full name: its folder plus its title. Two names are equal when folder and title match
/// ordinally, whatever their <see cref="Uuid"/>.
/// </summary>
public sealed record EntryName(string GroupPath, string Title)
{
    public string GroupPath { get; } = GroupPath
        ?? throw new ArgumentNullException(nameof(GroupPath));
    public string Title { get; } = Title
        ?? throw new ArgumentNullException(nameof(Title));

    /// <summary>The entry's identifier in its source, when it has one.</summary>
    public string? Uuid { get; init; }

    /// <summary>
    /// Ordinal, so case counts: "Web/Mail" and "web/Mail" are different names.
    /// </summary>
    public bool Equals(EntryName? other) =>
        other is not null
        && string.Equals(GroupPath, other.GroupPath, StringComparison.Ordinal)
        && string.Equals(Title, other.Title, StringComparison.Ordinal);

    /// <summary>
    /// Hashes exactly the two fields Equals compares, so names that differ only in Uuid hash alike.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(GroupPath, Title);

    /// <summary>The name of an entry already in the vault.</summary>
    public static EntryName Of(VaultEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        return new(entry.GroupPath, entry.Title);
    }

    /// <summary>A name from its printed form: the closing <c>'/'</c> parts the title from the folders
    /// before it, and a name with no folders lives at the root.</summary>
    public static EntryName Parse(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        // Only the last slash splits: "Work/Web/Mail" gives folder "Work/Web" and title "Mail",
        // while "/Mail" gives an empty folder just like the root name "Mail".
        int separator = path.LastIndexOf('/');
        return separator < 0
            ? new(string.Empty, path)
            : new(path[..separator], path[(separator + 1)..]);
    }
}
