/*
 * What an agent's bridge exposes of the vault, from its --expose words: "all" (or nothing given)
 * for every item, "group:<path>" for the items in a group and below it, "project:<name>" for the
 * variables of one project's items. Reach says how far one item is exposed; Permits says whether
 * a field of an item so reached may be named.
 */
using Qualelia.Core.Approval;

namespace Qualelia.Core;

/// <summary>The part of the vault one bridge exposes.</summary>
public sealed class EntryExposure
{
    private readonly bool _all;
    private readonly IReadOnlyList<string> _groups;
    private readonly IReadOnlyList<string> _projects;

    private EntryExposure(bool all, IReadOnlyList<string> groups, IReadOnlyList<string> projects)
    {
        _all = all;
        _groups = groups;
        _projects = projects;
    }

    /// <summary>The exposure <paramref name="words"/> name; false, with the problem, for a word that does not read.</summary>
    public static bool TryCreate(IReadOnlyList<string>? words, out EntryExposure? exposure, out string? problem)
    {
        exposure = null;
        var groups = new List<string>();
        var projects = new List<string>();
        var all = words is null || words.Count == 0;
        foreach (var word in words ?? [])
        {
            if (word == "all")
            {
                all = true;
            }
            else if (word.StartsWith("group:", StringComparison.Ordinal) && word.Length > 6)
            {
                groups.Add(word[6..].Trim('/'));
            }
            else if (word.StartsWith("project:", StringComparison.Ordinal) && ProjectTag.TryFor(word[8..], string.Empty, out _, out _))
            {
                projects.Add(word[8..]);
            }
            else
            {
                problem = $"'{EntryNameSanitizer.Sanitize(word, 64).Text}' is not all, group:<path> or project:<name>";
                return false;
            }
        }

        exposure = new EntryExposure(all, groups, projects);
        problem = null;
        return true;
    }

    /// <summary>How far <paramref name="entry"/>, carrying <paramref name="tags"/>, is exposed.</summary>
    public ExposureReach Reach(EntryName entry, IReadOnlyList<string> tags)
    {
        ArgumentNullException.ThrowIfNull(entry);
        if (ReservedGroups.IsReserved(entry.GroupPath))
        {
            return ExposureReach.None;
        }

        if (_all || _groups.Any(group => entry.GroupPath.Trim('/') is var path && (path == group || path.StartsWith(group + "/", StringComparison.Ordinal))))
        {
            return ExposureReach.Entry;
        }

        return (tags ?? []).Select(ProjectTag.Read).Any(tag => tag.Kind == ProjectTagKind.Member && _projects.Contains(tag.Project!))
            ? ExposureReach.ProjectFields
            : ExposureReach.None;
    }

    /// <summary>Whether an item reached as <paramref name="reach"/> may have its field <paramref name="named"/> named.</summary>
    public static bool Permits(ExposureReach reach, string named) => reach switch
    {
        ExposureReach.Entry => true,
        ExposureReach.ProjectFields => CredentialFields.IsCustom(named),
        _ => false,
    };
}
