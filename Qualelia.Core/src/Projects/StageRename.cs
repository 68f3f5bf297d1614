/*
 * Plans and applies renaming one stage of a project. Preview narrows each project member to the
 * tags naming that stage, looks up the project's known stages in the catalog, and picks the first
 * refusal. It also decides whether the stage's home entry is retitled too. Describe states the
 * change and any switch in protection, and TryApply rebuilds the preview and writes only when it
 * still matches. Every old stage tag on an item is replaced by the single tag ProjectTag.TryFor
 * builds.
 */
using System.Globalization;
using Qualelia.Core.Approval;

namespace Qualelia.Core.Projects;

/// Renaming a stage replaces, on every item tagged it, the word after <c>env:&lt;project&gt;:</c>, and renames the stage's own home entry: exactly what the preview shows, nothing else.
public sealed class StageRename
{
    private StageRename(string project, string stage, string renamed, IReadOnlyList<ProjectTagged> retagged, EntryName? home, string? refusal)
    {
        Project = project;
        Stage = stage;
        Renamed = renamed;
        Retagged = retagged;
        Home = home;
        Refusal = refusal;
    }

    public string Project { get; }
    public string Stage { get; }
    public string Renamed { get; }

    /// The project's items tagged for the stage, each with only the tags that name it.
    public IReadOnlyList<ProjectTagged> Retagged { get; }
    /// <summary>
    /// The stage's home entry when it is to be retitled; null when it is not, and always null for a
    /// refused preview.
    /// </summary>
    public EntryName? Home { get; }
    public string? Refusal { get; }

    /// Whether the stage would start or stop asking before its values are released, the moment the rename lands. <c>null</c> when nothing about that changes.
    public bool? BecomesProtected => EnvProfileNames.IsProtected(Stage) == EnvProfileNames.IsProtected(Renamed) ? null : EnvProfileNames.IsProtected(Renamed);

    public static StageRename Preview(Vault vault, string project, string stage, string renamed)
    {
        ArgumentNullException.ThrowIfNull(vault, nameof(vault));
        ArgumentNullException.ThrowIfNull(project, nameof(project));
        ArgumentNullException.ThrowIfNull(stage, nameof(stage));
        ArgumentNullException.ThrowIfNull(renamed, nameof(renamed));
        // Only the tags that name this stage, and only the items that carry one.
        var members = ProjectEdit.Members(vault, project).Select(tagged => tagged with { Tags = [.. tagged.Tags.Where(tag => string.Equals(ProjectTag.Read(tag).Environment, stage, StringComparison.Ordinal))] }).Where(tagged => tagged.Tags.Count > 0).ToList();
        // A project missing from the catalog lists no stages, so then only dev counts as taken.
        var environments = ProjectCatalog.Read(vault).Projects.FirstOrDefault(listing => string.Equals(listing.Name, project, StringComparison.Ordinal))?.Environments.Select(environment => environment.Name).ToList() ?? [];
        string? refusal = null;
        // The checks run in order and the first failure wins.
        if (string.Equals(stage, "dev", StringComparison.Ordinal)) refusal = $"dev can't be renamed: it is the stage a command uses when it names none, and items tagged env:<environment> are in it";
        else if (!EnvProfileNames.IsValid(renamed, out var reason)) refusal = reason;
        else if (string.Equals(stage, renamed, StringComparison.Ordinal)) refusal = $"the new name is the one it has";
        else if (string.Equals(renamed, "dev", StringComparison.Ordinal) || environments.Contains(renamed, StringComparer.Ordinal)) refusal = $"{renamed} is already a stage of {EntryNameSanitizer.Sanitize(project).Text}";
        else if (members.Count == 0) refusal = $"no item is in {EntryNameSanitizer.Sanitize(project).Text}/{stage}";
        // The home entry is renamed only when it carries the stage and the new stage has no home yet.
        var oldHome = EnvStore.HomeEntry(project, stage);
        // Worked out only for an accepted preview, and only when the old home is among the tagged
        // items and the new home title is still free.
        var home = refusal is null && members.Any(member => member.Entry == oldHome) && vault.Find(EnvStore.HomeEntry(project, renamed)) is null ? oldHome : null;
        return new StageRename(project, stage, renamed, members, home, refusal);
    }

    public IReadOnlyList<string> Describe()
    {
        var project = EntryNameSanitizer.Sanitize(Project).Text;
        var summaries = new List<string> { string.Create(CultureInfo.InvariantCulture, $"{Retagged.Count} {(Retagged.Count == 1 ? "item is" : "items are")} tagged env:{project}:{Renamed} in place of env:{project}:{Stage}.") };
        if (Home is not null) summaries.Add($"{ApprovalPrompt.Shown(Home)} becomes {ApprovalPrompt.Shown(EnvStore.HomeEntry(Project, Renamed))}.");
        if (BecomesProtected is { } asks) summaries.Add(asks ? $"{Renamed} is a protected name: every release of it through an agent, a token or a terminal is asked every time." : $"{Renamed} is not a protected name: {Stage}'s values stop being asked about every time.");
        return summaries;
    }

    /// The preview is read again first: a refusal, or any difference from what the user saw, stops it before anything is written.
    public bool TryApply(Vault vault, out string problem)
    {
        ArgumentNullException.ThrowIfNull(vault, nameof(vault));
        var now = Preview(vault, Project, Stage, Renamed);
        if ((now.Refusal ?? Refusal) is { } refusal)
        {
            problem = refusal;
            return false;
        }
        // Home is compared too, so a home entry for the new name appearing since the preview also
        // stops the rename.
        if (!now.Retagged.SequenceEqual(Retagged) || now.Home != Home)
        {
            problem = $"{EntryNameSanitizer.Sanitize(Project).Text}/{Stage} changed since this was shown, so nothing was renamed; look at it again";
            return false;
        }
        // The tag is built only after all checks, and a failure here still leaves the vault
        // untouched.
        if (!ProjectTag.TryFor(Project, Renamed, out var newTag, out var error))
        {
            problem = error;
            return false;
        }
        foreach (var member in Retagged)
        {
            // An item carrying several tags for the stage ends with just the one new tag.
            vault.RemoveTags(member.Entry, member.Tags);
            vault.AddTag(member.Entry, newTag);
        }
        // The tags are already changed, so a home entry that keeps its title still leaves the stage renamed.
        if (Home is { } entry && vault.RenameEntry(entry, EnvStore.HomeEntry(Project, Renamed).Title, out _) is not OrganizeOutcome.Renamed)
        {
            problem = $"{ApprovalPrompt.Shown(entry)} kept its title; the stage is renamed";
            // This returns true with problem set, so a caller must read problem even on success.
            return true;
        }
        problem = string.Empty;
        return true;
    }
}
