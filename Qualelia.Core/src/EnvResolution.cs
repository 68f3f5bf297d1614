/*
 * Reads a project stage's variables out of one snapshot: the items tagged for the stage (skipping
 * qualelia's own groups), each item's variables (its custom fields named like variables), where
 * each key comes from, and the keys that cannot be given a value (an expired item, an empty value).
 */
namespace Qualelia.Core;

/// <summary>One key of a stage, the item that holds it, and its value.</summary>
public sealed record EnvMember(string Key, string Value, EnvSnapshotEntry Entry);

/// <summary>Where one key of a stage comes from.</summary>
public sealed record EnvSource(string Key, EntryName Entry);

/// <summary>A stage's variables as listed: whether project and stage exist, the values and their items.</summary>
public sealed record EnvListing(EnvOutcome Outcome, IReadOnlyList<EnvVariable> Variables, IReadOnlyList<EnvSource> Sources);

/// <summary>Resolution of a project stage's variables.</summary>
public static class EnvResolution
{
    /// <summary>Every key of the stage with its item, in item then field order, and the keys that cannot be used.</summary>
    public static IEnumerable<EnvMember> Members(EnvSnapshot snapshot, string project, string profile, out IReadOnlyList<EnvProblem> problems) =>
        Members(snapshot, project, profile, null, out problems);

    private static List<EnvMember> Members(EnvSnapshot snapshot, string project, string profile, DateTimeOffset? now, out IReadOnlyList<EnvProblem> problems)
    {
        var members = new List<EnvMember>();
        var found = new List<EnvProblem>();
        foreach (var entry in snapshot.Entries.Where(entry => IsIn(entry, project, profile))
                     .OrderBy(entry => entry.Name.GroupPath, StringComparer.Ordinal).ThenBy(entry => entry.Name.Title, StringComparer.Ordinal))
        {
            foreach (var field in entry.Fields.Where(field => EnvConvention.IsEnvNamedField(field.Name)))
            {
                members.Add(new EnvMember(field.Name, field.Value, entry));
                if (now is { } at && entry.Expires is { } expires && expires <= at)
                    found.Add(new EnvProblem(field.Name, $"comes from {Approval.ApprovalPrompt.Shown(entry.Name)}, which expired"));
            }
        }
        problems = found;
        return members;
    }

    /// <summary>Whether <paramref name="entry"/> is tagged for the project's stage, outside qualelia's own groups.</summary>
    internal static bool IsIn(EnvSnapshotEntry entry, string project, string profile) =>
        !ReservedGroups.IsReserved(entry.Name.GroupPath)
        && entry.Tags.Select(ProjectTag.Read).Any(tag => tag.Kind == ProjectTagKind.Member
            && string.Equals(tag.Project, project, StringComparison.Ordinal)
            && string.Equals(tag.Environment, profile, StringComparison.Ordinal));

    /// <summary>The stage's variables and where each comes from, as stored.</summary>
    public static EnvListing List(Vault vault, string project, string profile) =>
        List(vault.ReadEnvSnapshot(), project, profile, null, out _);

    /// <summary>The stage's variables, with the keys that cannot be used now.</summary>
    public static EnvListing ListFilled(Vault vault, string project, string profile, TimeProvider clock, out IReadOnlyList<EnvProblem> problems) =>
        List(vault.ReadEnvSnapshot(), project, profile, clock.GetUtcNow(), out problems);

    private static EnvListing List(EnvSnapshot snapshot, string project, string profile, DateTimeOffset? now, out IReadOnlyList<EnvProblem> problems)
    {
        problems = [];
        var listing = ProjectCatalog.Read(snapshot).Projects.FirstOrDefault(listed => string.Equals(listed.Name, project, StringComparison.Ordinal));
        if (listing is null) return new EnvListing(EnvOutcome.NoProject, [], []);
        if (!listing.Environments.Any(environment => string.Equals(environment.Name, profile, StringComparison.Ordinal)))
            return new EnvListing(EnvOutcome.NoProfile, [], []);
        var members = Members(snapshot, project, profile, now, out problems);
        return new EnvListing(EnvOutcome.Resolved,
            [.. members.Select(member => new EnvVariable(member.Key, member.Value))],
            [.. members.Select(member => new EnvSource(member.Key, member.Entry.Name))]);
    }

    /// <summary>The stage resolved at <paramref name="now"/>, with the members it was resolved from.</summary>
    public static EnvResolved Resolve(EnvSnapshot snapshot, string project, string profile, IReadOnlyList<string>? keys, DateTimeOffset now, out IReadOnlyList<EnvMember> members)
    {
        var listing = List(snapshot, project, profile, now, out var problems);
        members = listing.Outcome == EnvOutcome.Resolved ? Members(snapshot, project, profile, now, out _) : [];
        if (listing.Outcome != EnvOutcome.Resolved)
            return EnvResolved.Refused(project, listing.Outcome, listing.Outcome == EnvOutcome.NoProject
                ? $"there is no project '{project}'" : $"'{project}' has no '{profile}' stage", profile, null);
        var wanted = keys is null ? listing.Variables : [.. listing.Variables.Where(variable => keys.Contains(variable.Key, StringComparer.Ordinal))];
        return new EnvResolved(project, profile, problems.Count == 0 ? EnvOutcome.Resolved : EnvOutcome.Unusable)
        {
            Variables = wanted,
            Entries = [.. members.Select(member => member.Entry.Name).Distinct()],
            Problems = problems,
        };
    }

    /// <summary>Whether releasing <paramref name="entry"/>'s values always needs a person's live approval.</summary>
    public static bool RequiresLiveApproval(EnvSnapshotEntry entry) =>
        entry.Tags.Select(ProjectTag.Read).Any(tag => tag.Kind == ProjectTagKind.Malformed
            || tag.Kind == ProjectTagKind.Member && EnvProfileNames.IsProtected(tag.Environment!));

    /// <summary>Whether the key is a custom field named like a standard one ("PASSWORD"), which is never released.</summary>
    public static bool IsNamedLikeStandard(EnvSource source) => FieldNameRules.IsStandard(source.Key);
}
