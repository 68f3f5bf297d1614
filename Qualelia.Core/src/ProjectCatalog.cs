/*
 * Turns a vault's tagged entries into a read-only listing of projects, each holding ordered
 * environments and their member entries, plus a sorted list of malformed-tag problems. Read(Vault)
 * takes a snapshot and passes it to Read(EnvSnapshot). That method skips entries in reserved
 * groups, groups member tags by project and then environment, and sorts every level ordinally. The
 * private constructor then turns the finished listing into a per-entry membership index, so
 * EnvironmentsOf and AlsoIn answer without scanning again. MemberTags is a separate static pass
 * over the vault's raw tags.
 */
using Qualelia.Core;

namespace Qualelia.Core;

/// <summary>
/// The projects adapter, built over Vault's four calls and nothing else: tags on entries
/// today, custom data or a sidecar group if the tag route is outgrown (one rewrite of this
/// file, never the shell). The "Env: dev/prod" rule below is spelled here and nowhere in the
/// spine — Env* stays Project's field name, but EnvSnapshot carries no membership behavior
/// and the spine's only tag reads are the unfiltered ones this file already does.
/// Value semantics: anchors hold the catalog they rode in on.
/// </summary>
public sealed class ProjectCatalog
{
    /// <summary>
    /// Reverse index from an entry to every pair it appears in. It is filled only in the
    /// constructor and only read after that. An entry with no member tags has no key.
    /// </summary>
    private readonly Dictionary<EntryName, List<ProjectMembership>> _memberships = new();

    private ProjectCatalog(
        IReadOnlyList<ProjectListing> projects,
        IReadOnlyList<ProjectTagProblem> problems)
    {
        Projects = projects;
        Problems = problems;
        foreach (var project in projects)
        {
            foreach (var environment in project.Environments)
            {
                foreach (var entry in environment.Members)
                {
                    // Lists are filled in listing order, so each entry's memberships follow the
                    // same project-then-environment order as Projects. Because members were
                    // de-duplicated, each pair appears at most once per entry.
                    if (!_memberships.TryGetValue(entry, out var list))
                    {
                        list = _memberships[entry] = [];
                    }

                    list.Add(new ProjectMembership(project.Name, environment.Name));
                }
            }
        }
    }

    public IReadOnlyList<ProjectListing> Projects { get; }

    public IReadOnlyList<ProjectTagProblem> Problems { get; }

    /// <summary>
    /// Never null.
    /// </summary>
    public IReadOnlyList<ProjectMembership> EnvironmentsOf(EntryName entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        // An unknown entry gets a new empty list instead of null.
        return _memberships.TryGetValue(entry, out var list) ? list : [];
    }

    /// <summary>
    /// Never null. One entry may carry several memberships, so the detail's "also in:" list is
    /// the entry's memberships minus the one being viewed.
    /// </summary>
    public IReadOnlyList<ProjectMembership> AlsoIn(EntryName entry, string project, string environment)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(environment);
        // A membership is dropped only when both its project and its environment match ordinally.
        // For example, an entry in app/dev and app/prod, viewed from app/dev, yields only
        // app/prod.
        return
        [
            .. EnvironmentsOf(entry).Where(membership =>
                !string.Equals(membership.Project, project, StringComparison.Ordinal)
                || !string.Equals(membership.Environment, environment, StringComparison.Ordinal)),
        ];
    }

    /// <summary>
    /// Returns each distinct member tag string from non-reserved entries, sorted ordinally.
    /// Malformed and other tag kinds are filtered out through ProjectTag.Read. It reads tags
    /// directly and does not build a catalog.
    /// </summary>
    public static IReadOnlyList<string> MemberTags(Vault vault)
    {
        ArgumentNullException.ThrowIfNull(vault);
        return
        [
            .. vault.ReadTags()
                .Where(entry => !ReservedGroups.IsReserved(entry.Name.GroupPath))
                .SelectMany(entry => entry.Tags)
                .Where(tag => ProjectTag.Read(tag).Kind == ProjectTagKind.Member)
                .Distinct(StringComparer.Ordinal)
                .Order(StringComparer.Ordinal),
        ];
    }

    public static ProjectCatalog Read(Vault vault)
    {
        ArgumentNullException.ThrowIfNull(vault);
        return Read(vault.ReadEnvSnapshot());
    }

    /// <summary>
    /// Internal because the adapter (not the spine) carries the project rules in their final home.
    /// The shell reads through Read(Vault); the library's own tests read the same path.
    /// </summary>
    internal static ProjectCatalog Read(EnvSnapshot snapshot)
    {
        // Keys are project, then environment, then member entries, compared ordinally, so "Dev"
        // and "dev" are separate keys.
        var tagged = new Dictionary<string, Dictionary<string, List<EntryName>>>(StringComparer.Ordinal);
        var problems = new List<ProjectTagProblem>();

        // Sort key: root entries have an empty GroupPath and sort by title alone; all others sort
        // as "group/title".
        static string Path(EntryName entry) =>
            entry.GroupPath.Length == 0 ? entry.Title : entry.GroupPath + "/" + entry.Title;

        foreach (var env in snapshot.Entries)
        {
            var name = env.Name;
            // Entries in reserved groups add neither memberships nor problems.
            if (ReservedGroups.IsReserved(name.GroupPath))
            {
                continue;
            }

            foreach (var reading in env.Tags.Select(ProjectTag.Read))
            {
                switch (reading.Kind)
                {
                    // A malformed tag is recorded, and the entry's other tags are still read.
                    // Kinds other than Malformed and Member match no case and are ignored.
                    case ProjectTagKind.Malformed:
                        problems.Add(new ProjectTagProblem(
                            name, reading.Tag, reading.Problem!, reading.Protects));
                        break;
                    case ProjectTagKind.Member:
                        var project = reading.Project!;
                        var environment = reading.Environment!;
                        if (!tagged.TryGetValue(project, out var byEnvironment))
                        {
                            byEnvironment = tagged[project] = new Dictionary<string, List<EntryName>>(StringComparer.Ordinal);
                        }

                        if (!byEnvironment.TryGetValue(environment, out var members))
                        {
                            members = byEnvironment[environment] = [];
                        }

                        // An entry carrying the same pair twice is added twice here; the Distinct
                        // below merges the copies.
                        members.Add(name);
                        break;
                }
            }
        }

        // Environments sort with "dev" first, since false orders before true, then unprotected
        // before protected, then by name. For example, with dev, staging unprotected and prod
        // protected, the order is dev, staging, prod.
        IReadOnlyList<ProjectListing> listings =
        [
            .. tagged                                 // map key order is the database's
                .Keys.Order(StringComparer.Ordinal)   // ordinal — never culture collation: Spanish
                                                      // tables reorder the same members
                .Select(project => new ProjectListing(
                    project,
                    [
                        .. tagged[project].Select(environment =>
                            new ProjectEnvironment(
                                environment.Key, EnvProfileNames.IsProtected(environment.Key),
                                [
                                    .. environment.Value
                                        .Distinct()
                                        .OrderBy(entry => Path(entry), StringComparer.Ordinal),
                                ]))
                            .OrderBy(environment => !string.Equals(environment.Name, "dev", StringComparison.Ordinal))
                            .ThenBy(environment => environment.IsProtected)
                            .ThenBy(environment => environment.Name, StringComparer.Ordinal),
                    ])),
        ];

        // Problems are sorted by entry path and then tag text, so their order does not depend on
        // the snapshot's entry order.
        return new ProjectCatalog(
            listings,
            [
                .. problems.OrderBy(problem => Path(problem.Entry), StringComparer.Ordinal)
                    .ThenBy(problem => problem.Tag, StringComparer.Ordinal),
            ]);
    }
}
