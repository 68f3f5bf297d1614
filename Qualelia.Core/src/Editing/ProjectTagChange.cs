/*
 * What tagging an item into a project stage, or untagging it, will say before it is done: the tags
 * added or removed, and the stages the item is in besides.
 */
namespace Qualelia.Core.Editing;

/// <summary>A planned tag change on one item.</summary>
public sealed record ProjectTagChange(EntryName Entry, IReadOnlyList<string> Tags, bool Tagging, IReadOnlyList<ProjectMembership> Others)
{
    public static ProjectTagChange Preview(Vault vault, EntryName entry, List<string> tags, bool tagging)
    {
        var catalog = ProjectCatalog.Read(vault);
        var changed = tags.Select(ProjectTag.Read).Where(tag => tag.Kind == ProjectTagKind.Member)
            .Select(tag => new ProjectMembership(tag.Project!, tag.Environment!)).ToList();
        return new ProjectTagChange(entry, tags, tagging, [.. catalog.EnvironmentsOf(entry).Where(held => !changed.Contains(held))]);
    }

    public IReadOnlyList<string> Describe()
    {
        var item = Approval.ApprovalPrompt.Shown(Entry);
        List<string> says = [.. Tags.Select(tag => Tagging ? $"Tags {item} {tag}." : $"Removes the tag {tag} from {item}.")];
        if (Others.Count > 0)
            says.Add($"{item} stays in {string.Join(", ", Others.Select(other => other.ToString()))}.");
        if (Tags.Select(ProjectTag.Read).Any(tag => tag.Environment is { } stage && EnvProfileNames.IsProtected(stage)))
            says.Add(Tagging ? "Releasing its values will always ask first." : "Its values no longer ask first for that stage.");
        return says;
    }
}
