/*
 * What a search found and how found entries relate: FoundAccess pairs an entry with its links, and
 * an AccessLink says what ties one entry to another (the same account, the same site, shared
 * projects, a field reference either way) and how strongly.
 */
namespace Qualelia.Core;

/// <summary>An entry a search found, with the entries related to it.</summary>
public sealed record FoundAccess(IndexedEntry Entry, IReadOnlyList<AccessLink> Links);

/// <summary>What ties a found entry to another one.</summary>
/// <param name="Name">The other entry.</param>
/// <param name="Site">The site both are for, if any.</param>
/// <param name="Projects">The projects both belong to.</param>
public sealed record AccessLink(EntryName Name, string? Site, IReadOnlyList<string> Projects)
{
    /// <summary>Both hold the same username.</summary>
    public bool SameAccount { get; init; }

    /// <summary>The found entry's fields reference the other one.</summary>
    public bool References { get; init; }

    /// <summary>The other entry's fields reference the found one.</summary>
    public bool ReferencedBy { get; init; }

    /// <summary>How closely the two are tied: a reference or a shared account counts most, then a site, then each shared project.</summary>
    public int Strength => (References ? 4 : 0) + (ReferencedBy ? 4 : 0) + (SameAccount ? 3 : 0) + (Site is null ? 0 : 2) + Projects.Count;

    /// <summary>Nothing ties the two.</summary>
    public bool IsEmpty => Strength == 0;
}
