/*
 * What deleting or renaming a project reads first: every item outside qualelia's own groups that
 * carries a member tag of the project, with those tags in the order the item holds them.
 */
namespace Qualelia.Core.Projects;

/// <summary>Reads for the project edits.</summary>
public static class ProjectEdit
{
    /// <summary>The project's items and their tags naming it, ordered by item path.</summary>
    public static IReadOnlyList<ProjectTagged> Members(Vault vault, string project) =>
    [
        .. vault.ReadEnvSnapshot().Entries
            .Where(entry => !ReservedGroups.IsReserved(entry.Name.GroupPath))
            .Select(entry => new ProjectTagged(entry.Name, [.. entry.Tags.Where(tag => ProjectTag.Read(tag) is { Kind: ProjectTagKind.Member } read
                && string.Equals(read.Project, project, StringComparison.Ordinal))]))
            .Where(tagged => tagged.Tags.Count > 0)
            .OrderBy(tagged => tagged.Entry.GroupPath, StringComparer.Ordinal).ThenBy(tagged => tagged.Entry.Title, StringComparer.Ordinal),
    ];
}
