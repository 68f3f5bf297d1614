/*
 * Plans and carries out deleting a project from the vault in two steps. Preview sorts each project
 * member into items to trash and items that only lose their tags. Describe turns that plan into
 * sentences for the user. TryApply rebuilds the plan from the live vault and writes only if it
 * matches. The plan cannot change after Preview, so the instance that was described is exactly the
 * one applied.
 */
using System.Globalization;
using Qualelia.Core.Approval;

namespace Qualelia.Core.Projects;

/// Deleting a project: what changes in the vault is exactly what the preview shows and nothing else.
public sealed class ProjectDeletion
{
    private ProjectDeletion(string project, IReadOnlyList<EntryName> toTrash, IReadOnlyList<ProjectTagged> toUntag)
    {
        Project = project;
        ToTrash = toTrash;
        ToUntag = toUntag;
    }

    public string Project { get; }

    /// Moved to the recycle bin: items in the project's home group that no other project tags.
    public IReadOnlyList<EntryName> ToTrash { get; }

    /// Kept, losing only the tags that name this project: a second project carried by the same item stays as it was.
    public IReadOnlyList<ProjectTagged> ToUntag { get; }

    public static ProjectDeletion Preview(Vault vault, string project)
    {
        ArgumentNullException.ThrowIfNull(vault, nameof(vault));
        ArgumentNullException.ThrowIfNull(project, nameof(project));
        var trash = new List<EntryName>();
        var untag = new List<ProjectTagged>();
        foreach (var member in ProjectEdit.Members(vault, project))
        {
            // Only an item in the project's home group whose member tags all name this project is the project's own.
            var mine = EnvConvention.IsHomeGroup(member.Entry.GroupPath, project)
                       && (vault.Tags(member.Entry) ?? []).Select(ProjectTag.Read).Where(tag => tag.Kind == ProjectTagKind.Member).All(tag => string.Equals(tag.Project, project, StringComparison.Ordinal));
            if (mine) trash.Add(member.Entry);
            else untag.Add(member);
        }
        return new ProjectDeletion(project, trash, untag);
    }

    public IReadOnlyList<string> Describe()
    {
        var summaries = new List<string>();
        // Two items read "2 items move to Trash: a, b." and one reads "1 item moves to Trash: a.".
        if (ToTrash.Count > 0) summaries.Add($"{Count(ToTrash.Count)} {(ToTrash.Count == 1 ? "moves" : "move")} to Trash: {string.Join(", ", ToTrash.Select(ApprovalPrompt.Shown))}.");
        foreach (var member in ToUntag)
            summaries.Add($"'{EntryNameSanitizer.Sanitize(member.Entry.Title).Text}' stays, untagged ({string.Join(", ", member.Tags.Select(tag => EntryNameSanitizer.Sanitize(tag).Text))}).");
        return summaries;
    }

    /// Re-read before applying: anything that changed since Preview is a reason to look again, not a deletion the user never saw. Untagging comes first, trashing last.
    public bool TryApply(Vault vault, out string problem)
    {
        ArgumentNullException.ThrowIfNull(vault, nameof(vault));
        var now = Preview(vault, Project);
        // Both lists are compared in order and by value, and ProjectTagged compares its tags in
        // order, so even a reordered tag list counts as a change.
        if (!now.ToTrash.SequenceEqual(ToTrash) || !now.ToUntag.SequenceEqual(ToUntag))
        {
            problem = $"'{EntryNameSanitizer.Sanitize(Project).Text}' changed since this was shown, so nothing was deleted; look at it again";
            return false;
        }
        // This check comes after the comparison, so a project that was empty and still is gets
        // reported as having no items rather than as changed.
        if (ToTrash.Count == 0 && ToUntag.Count == 0)
        {
            problem = $"no item is in '{EntryNameSanitizer.Sanitize(Project).Text}'";
            return false;
        }
        foreach (var member in ToUntag) vault.RemoveTags(member.Entry, member.Tags);
        foreach (var entry in ToTrash) vault.RemoveEntry(entry, out var recycled);
        problem = string.Empty;
        return true;
    }

    /// <summary>
    /// Invariant culture keeps the digits the same whatever the user's locale.
    /// </summary>
    private static string Count(int items) => items == 1 ? "1 item" : string.Create(CultureInfo.InvariantCulture, $"{items} items");
}
