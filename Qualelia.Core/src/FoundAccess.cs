/*
 * Narrows a vault index to the entries the access rules admit, then searches, ranks and relates
 * entries within that admitted list. Admitted runs first, and its output is the list that Find,
 * LinksOf and Projects take, so they only see entries whose reach is not Closed. Find keeps an
 * entry only if it meets every criterion the query sets, orders the matches by host rank, text
 * rank and link strength, and attaches each result's related entries through Linked. Projects then
 * sums up the projects those results name, counting members and reading environments only from
 * that same admitted list.
 */
using Qualelia.Core.Browser;

namespace Qualelia.Core;

/// <summary>One project somebody can reach, what lives in it and the environments used there.</summary>
/// <param name="Name">The project as it is tagged.</param>
/// <param name="Environments">The environments the project uses, each named once.</param>
/// <param name="Items">How many of the items shown belong to it.</param>
public sealed record AccessProject(string Name, IReadOnlyList<string> Environments, int Items);

/// <summary>
/// The readable middle of access discovery. <see cref="AccessIndex.Admitted(System.Collections.Generic.IEnumerable{IndexedEntry}, EntryExposure)"/> takes
/// the groups somebody may use, and <see cref="AccessIndex.Find"/>, <see cref="AccessIndex.Projects"/> and
/// <see cref="AccessIndex.LinksOf"/> work on what remains, so discovery can never offer an item the caller was not shown retrieval for.
/// </summary>
public static class AccessIndex
{
    /// <summary>The most results one call returns; a caller that wants more narrows the query rather than pages without end.</summary>
    public const int MaximumResults = 25;

    /// <summary>The most related items one result lists on its own, so that a find result stays a screen.</summary>
    public const int MaximumLinks = 8;

    /// <summary>The most projects <see cref="Projects"/> names, so that discovery stays a screen.</summary>
    public const int MaximumProjects = 8;

    /// <summary>The most environments a project is shown with.</summary>
    public const int MaximumEnvironments = 8;

    /// <summary>The most items admission lets through.</summary>
    private const int Unenumerated = 4096;

    /// <summary>
    /// The items somebody may discover among these groups: every item whose reach is not closed, each narrowed to the reach the rules grant it.
    /// Selection runs afterwards over what this returns.
    /// </summary>
    public static IReadOnlyList<IndexedEntry> Admitted(IEnumerable<IndexedEntry> index, EntryExposure exposure)
    {
        ArgumentNullException.ThrowIfNull(index);
        ArgumentNullException.ThrowIfNull(exposure);

        List<IndexedEntry> admitted = [];

        // Reach is worked out once per entry and carried in a tuple, so the filter and the
        // narrowing share one result. Take keeps the first 4096 admitted entries in source order
        // and drops any after them. Because the sequence is lazy, no reach is computed for entries
        // past the cap.
        admitted.AddRange(index.Select(entry => (entry, reach: exposure.Reach(entry.Listing.Name, entry.Listing.Tags)))
            .Where(admitted => admitted.reach != ExposureReach.None)
            .Select(admitted => admitted.entry.Within(admitted.reach))
            .Take(Unenumerated));

        return admitted.AsReadOnly();
    }

    /// <summary>
    /// The items among these that the query and the caller's rights allow them to learn of, best first, never more than <paramref name="limit"/>.
    /// </summary>
    /// <remarks>
    /// A host finds the credentials it authenticates, by its site as well as its exact host, before anything else names it. Text finds by name, the
    /// host, the username, the group, a project or a field. Related items extends every match with the items it shares a site, a project, an account
    /// or a reference with.
    /// </remarks>
    public static IReadOnlyList<FoundAccess> Find(
        IReadOnlyList<IndexedEntry> entries,
        AccessQuery query,
        int limit = MaximumResults)
    {
        ArgumentNullException.ThrowIfNull(entries);
        ArgumentNullException.ThrowIfNull(query);
        // A limit of zero or less is refused rather than returning nothing.
        ArgumentOutOfRangeException.ThrowIfLessThan(limit, 1);

        // Callers must set at least one criterion, so an empty query can never list the whole
        // admitted set.
        if (query.IsEmpty)
        {
            throw new ArgumentException("a search names text, a host, a kind, a related item or an environment", nameof(query));
        }

        // Blank or whitespace-only criteria count as unset, so they add no filter.
        var text = string.IsNullOrWhiteSpace(query.Text) ? null : query.Text.Trim();
        var handle = string.IsNullOrWhiteSpace(query.RelatedTo) ? null : query.RelatedTo.Trim();
        var project = string.IsNullOrWhiteSpace(query.Project) ? null : query.Project.Trim();
        WebOrigin? host = null;

        // A host that is given but can't be read returns no results. The search never drops that
        // criterion and widens.
        if (!(string.IsNullOrWhiteSpace(query.Host) || WebOrigin.TryReadItem(query.Host.Trim(), out host)))
        {
            return [];
        }

        // The related item is the first entry whose handle equals the trimmed text exactly. If
        // several share a handle, the one earliest in the list wins.
        var related = handle is null ? null : entries.FirstOrDefault(entry => EntryHandle.For(entry.Listing.Name) == handle);

        // An unknown related item returns nothing rather than an unfiltered list, just as an
        // unknown project matches nothing.
        if (handle is not null && related is null)
        {
            return [];
        }

        List<FoundAccess> found = [];

        // Each set criterion must hold, and criteria that are not set are skipped. With host set,
        // entries ranked 0 drop out. With RelatedTo set, the related entry drops out too, because
        // Link returns null for an entry paired with itself. Sorting falls to group path, title
        // and Uuid last so that equal ranks come out in a fixed order. For example, a host rank of
        // 2 always comes before a host rank of 1, whatever their text ranks.
        found.AddRange(entries.Select(entry => (entry, host: host is null ? 0 : HostRank(entry, host), text: text is null ? 0 : TextRank(entry, text), link: related is null ? null : Link(related, entry)))
            .Where(match =>
                (host is null || match.host > 0) &&
                (text is null || match.text > 0) &&
                (query.Kind is not { } kind || match.entry.Kind == kind) &&
                (project is null || match.entry.Projects.Contains(project, StringComparer.Ordinal)) &&
                (related is null || match.link is not null))
            .OrderByDescending(match => match.host)
            .ThenByDescending(match => match.text)
            .ThenByDescending(match => match.link?.Strength ?? 0)
            .ThenBy(match => match.entry.Listing.Name.GroupPath, StringComparer.Ordinal)
            .ThenBy(match => match.entry.Listing.Name.Title, StringComparer.Ordinal)
            .ThenBy(match => match.entry.Listing.Name.Uuid, StringComparer.Ordinal)
            .Take(limit)
            .Select(match => new FoundAccess(match.entry, Linked(match.entry, entries))));

        return found.AsReadOnly();
    }

    /// <summary>How strongly a host matches: the same origin, the same site including its subdomains, otherwise nothing at all.</summary>
    private static int HostRank(IndexedEntry entry, WebOrigin host)
    {
        // An entry with no origin can't match any host.
        if (entry.Origin is not { } origin)
        {
            return 0;
        }

        // Example: an entry at login.example.com searched by login.example.com ranks 2. It ranks 1
        // against another host only when both have the same non-null Site.
        if (origin.Host == host.Host)
        {
            return 2;
        }

        return host.Site is not null && origin.Site == host.Site ? 1 : 0;
    }

    private static int TextRank(IndexedEntry entry, string text)
    {
        // Higher numbers mean closer matches, and only the first rule that applies counts. For the
        // title "GitHub deploy", the text "github" gives 4 by prefix, "deploy" gives 3 by
        // containment, and "GitHub deploy" in any case gives 5.
        var name = entry.Listing.Name;

        // Every lower tier matches by a case-insensitive substring, and a null value never
        // matches.
        bool HasTag(string? value) => value is not null && value.Contains(text, StringComparison.OrdinalIgnoreCase);

        if (string.Equals(name.Title, text, StringComparison.OrdinalIgnoreCase))
        {
            return 5;
        }

        if (name.Title.StartsWith(text, StringComparison.OrdinalIgnoreCase))
        {
            return 4;
        }

        if (HasTag(name.Title))
        {
            return 3;
        }

        if (HasTag(entry.Origin?.Host) || HasTag(entry.Username))
        {
            return 2;
        }

        // Group path, project names and fields are the weakest evidence, so a hit on any of them
        // only ranks 1.
        return HasTag(name.GroupPath) ||
            entry.Projects.Any(HasTag) ||
            entry.Listing.Fields.Any(HasTag)
            ? 1
            : 0;
    }

    /// <summary>The items related to <paramref name="entry"/>, whatever the query asked.</summary>
    public static IReadOnlyList<AccessLink> LinksOf(IndexedEntry entry, IReadOnlyList<IndexedEntry> entries)
    {
        ArgumentNullException.ThrowIfNull(entry);
        ArgumentNullException.ThrowIfNull(entries);

        // Gives the same capped, ordered list that Find attaches to each of its results.
        return Linked(entry, entries);
    }

    /// <summary>The other items related to <paramref name="entry"/>, strongest first and never more than <see cref="MaximumLinks"/>.</summary>
    private static List<AccessLink> Linked(IndexedEntry entry, IReadOnlyList<IndexedEntry> entries)
    {
        // Link returns null both for the entry itself and for unrelated entries, and OfType drops
        // those nulls. Ties in strength fall back to the same name ordering Find uses.
        return entries.Select(other => Link(entry, other))
            .OfType<AccessLink>()
            .OrderByDescending(link => link.Strength)
            .ThenBy(link => link.Name.GroupPath, StringComparer.Ordinal)
            .ThenBy(link => link.Name.Title, StringComparer.Ordinal)
            .ThenBy(link => link.Name.Uuid, StringComparer.Ordinal)
            .Take(MaximumLinks)
            .ToList();
    }

    /// <summary>What <paramref name="entry"/> amounts to for <paramref name="other"/>, or nothing when the two are unrelated.</summary>
    private static AccessLink? Link(IndexedEntry entry, IndexedEntry other)
    {
        // An entry compared with itself is never reported as a link, so no entry lists itself as
        // related.
        if (ReferenceEquals(entry, other))
        {
            return null;
        }

        // Two entries share a site only when the first has a non-null Site equal to the other's.
        var site = entry.Origin?.Site is { } host && host == other.Origin?.Site ? host : null;

        // The intersection runs only when both entries have projects; otherwise an empty list
        // saves the work.
        var projects = entry.Projects.Count > 0 && other.Projects.Count > 0
            ? entry.Projects.Intersect(other.Projects, StringComparer.Ordinal).ToList().AsReadOnly()
            : (IReadOnlyList<string>)[];

        // The usernames must be non-null and equal for SameAccount. The two References calls
        // record each direction separately, so a one-way reference still makes a link.
        var linked = new AccessLink(other.Listing.Name, site, projects)
        {
            SameAccount = entry.Username is { } name && name == other.Username,
            References = References(entry, other),
            ReferencedBy = References(other, entry)
        };

        return linked.IsEmpty ? null : linked;
    }

    /// <summary>True when <paramref name="entry"/>'s references name <paramref name="other"/>.</summary>
    private static bool References(IndexedEntry entry, IndexedEntry other)
    {
        // An entry with no Uuid can't be referenced. Reference values are compared to the Uuid
        // ignoring case.
        return other.Listing.Name.Uuid is { } uuid && entry.References.Contains(uuid, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>Names the projects <paramref name="found"/> draws on and what lives in them, never more than <see cref="MaximumProjects"/>.</summary>
    /// <param name="found">The results, so that only the projects they name are walked.</param>
    /// <param name="entries">What the caller was shown, so that only those items are counted or used to fill an environment list.</param>
    public static IReadOnlyList<AccessProject> Projects(IEnumerable<FoundAccess> found, IReadOnlyList<IndexedEntry> entries)
    {
        ArgumentNullException.ThrowIfNull(found);
        ArgumentNullException.ThrowIfNull(entries);

        List<AccessProject> projects = [];

        // Only projects named by the results are walked, each once. The counts still cover every
        // admitted entry in the project, not only the results shown.
        projects.AddRange(found.SelectMany(item => item.Entry.Projects)
            .Distinct(StringComparer.Ordinal)
            .Select(project =>
            {
                var items = entries.Where(entry => entry.Projects.Contains(project, StringComparer.Ordinal)).ToList();
                // Environments come only from member tags for this exact project, each kept once,
                // sorted ordinally and cut to the first eight.
                var environments = items.SelectMany(member => member.Listing.Tags)
                    .Select(ProjectTag.Read)
                    .Where(tag => tag.Kind == ProjectTagKind.Member && tag.Project == project)
                    .Select(tag => tag.Environment)
                    .Distinct(StringComparer.Ordinal)
                    .Order(StringComparer.Ordinal)
                    .Take(MaximumEnvironments)
                    .ToList();

                // The projects with the most admitted entries come first; equal counts are sorted
                // by name.
                return new AccessProject(project, environments, items.Count);
            })
            .OrderByDescending(project => project.Items)
            .ThenBy(project => project.Name, StringComparer.Ordinal)
            .Take(MaximumProjects));

        return projects.AsReadOnly();
    }
}
