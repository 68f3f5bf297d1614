/*
 * Plans and applies renaming a project. Preview collects the tagged members, notes whether the
 * home group exists, and records the first reason to refuse. Describe states the change, and
 * TryApply rebuilds the preview and writes only when nothing differs. Writing renames the home
 * group first and then replaces each member's tags with Retag's output, so members inside the
 * group are addressed by its new path.
 */
using System.Globalization;
using Qualelia.Core.Approval;

namespace Qualelia.Core.Projects;

/// Renaming a project replaces, on every item tagged it, the project word after <c>env:</c> and keeps the environment; when the project's home group exists that group is renamed too.
public sealed class ProjectRename
{
    private ProjectRename(string project, string renamed, IReadOnlyList<ProjectTagged> retagged, bool movesGroup, string? refusal)
    {
        Project = project;
        Renamed = renamed;
        Retagged = retagged;
        MovesGroup = movesGroup;
        Refusal = refusal;
    }

    public string Project { get; }
    public string Renamed { get; }
    public IReadOnlyList<ProjectTagged> Retagged { get; }
    public bool MovesGroup { get; }

    /// <c>null</c> while the rename can happen.
    public string? Refusal { get; }

    /// The tag with the new project name and the environment it had: <c>env:api:production</c>, with <c>api</c> renamed to <c>web</c>, becomes <c>env:web:production</c>.
    public static string Retag(string tag, string renamed)
    {
        var read = ProjectTag.Read(tag);
        var environment = read.Environment;
        // A tag written without an environment is written back without one.
        return environment is null || string.Equals(tag, "env:" + read.Project, StringComparison.Ordinal) ? "env:" + renamed : "env:" + renamed + ":" + environment;
    }

    public static ProjectRename Preview(Vault vault, string project, string renamed)
    {
        ArgumentNullException.ThrowIfNull(vault, nameof(vault));
        ArgumentNullException.ThrowIfNull(project, nameof(project));
        ArgumentNullException.ThrowIfNull(renamed, nameof(renamed));
        var members = ProjectEdit.Members(vault, project);
        // This is worked out before validation, so even a refused preview records whether the
        // group exists.
        var movesGroup = vault.ReadGroupPaths().Contains(EnvConvention.GroupPath(project), StringComparer.Ordinal);
        string? refusal = null;
        // The checks run in order and the first failure wins: name shape, an unchanged name, a
        // name already in the catalog, a clashing group, then no members.
        if (!EnvConvention.IsValidProject(renamed, out var shape)) refusal = shape;
        else if (string.Equals(project, renamed, StringComparison.Ordinal)) refusal = $"the new name is the one it has";
        else if (ProjectCatalog.Read(vault).Projects.Any(listing => string.Equals(listing.Name, renamed, StringComparison.Ordinal)))
            refusal = $"'{EntryNameSanitizer.Sanitize(renamed).Text}' is already an environment; choose another name";
        else if (movesGroup && vault.ReadGroupPaths().Contains(EnvConvention.GroupPath(renamed), StringComparer.Ordinal))
            refusal = $"the group {EnvConvention.GroupPath(renamed)} is already there; rename or move it first";
        else if (members.Count == 0) refusal = $"no item is in '{EntryNameSanitizer.Sanitize(project).Text}'";
        return new ProjectRename(project, renamed, members, movesGroup, refusal);
    }

    public IReadOnlyList<string> Describe()
    {
        var oldName = EntryNameSanitizer.Sanitize(Project).Text;
        var newName = EntryNameSanitizer.Sanitize(Renamed).Text;
        // Counts every member, including those outside the home group; for 3 members and api
        // renamed to web it reads "3 items are tagged env:web in place of env:api.".
        var summaries = new List<string> { string.Create(CultureInfo.InvariantCulture, $"{Retagged.Count} {(Retagged.Count == 1 ? "item is" : "items are")} tagged env:{newName} in place of env:{oldName}.") };
        if (MovesGroup) summaries.Add($"The group {EnvConvention.GroupPath(oldName)} becomes {EnvConvention.GroupPath(newName)}.");
        return summaries;
    }

    public bool TryApply(Vault vault, out string problem)
    {
        ArgumentNullException.ThrowIfNull(vault, nameof(vault));
        var now = Preview(vault, Project, Renamed);
        // A refusal is an answer about the present, so it wins over one about the past.
        if ((now.Refusal ?? Refusal) is { } refusal)
        {
            problem = refusal;
            return false;
        }
        // Members and their tags are compared in order, and the group flag too, so what is written
        // matches what Describe showed.
        if (!now.Retagged.SequenceEqual(Retagged) || now.MovesGroup != MovesGroup)
        {
            problem = $"'{EntryNameSanitizer.Sanitize(Project).Text}' changed since this was shown, so nothing was renamed; look at it again";
            return false;
        }
        // The group is renamed before any tag changes, so if this fails no tag has been touched.
        if (MovesGroup && vault.RenameGroup(EnvConvention.GroupPath(Project), Renamed, out var ignored) is not GroupOutcome.Renamed)
        {
            problem = $"the group {EnvConvention.GroupPath(Project)} could not be renamed";
            return false;
        }
        foreach (var member in Retagged)
        {
            // Through the group's new path when it moved with it, because that is where the item now is.
            var entry = MovesGroup && EnvConvention.IsHomeGroup(member.Entry.GroupPath, Project) ? new EntryName(EnvConvention.GroupPath(Renamed), member.Entry.Title) : member.Entry;
            vault.RemoveTags(entry, member.Tags);
            // Distinct stops two old tags that retag to the same string from being added twice.
            foreach (var tag in member.Tags.Select(tag => Retag(tag, Renamed)).Distinct(StringComparer.Ordinal))
                vault.AddTag(entry, tag);
        }
        problem = string.Empty;
        return true;
    }
}
