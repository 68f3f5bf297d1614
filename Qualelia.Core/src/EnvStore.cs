/*
 * Writes and removes a project stage's variables in the vault. A plan reads where each key lives
 * now: a key an item of the stage already holds is replaced there (or left when its value is the
 * same), a new key goes to the stage's home item ("env/<project>/<stage>"), which the plan creates
 * and tags when it is not there yet. TryApply writes a plan as it was shown; the caller saves.
 */
namespace Qualelia.Core;

/// <summary>A vault's project variables, planned and written.</summary>
public sealed class EnvStore(Vault vault)
{
    /// <summary>The item new keys of a stage go to.</summary>
    public static EntryName HomeEntry(string project, string stage) => new(EnvConvention.GroupPath(project), stage);

    /// <summary>Plans writing <paramref name="variables"/>, each to the item holding its key, else to <paramref name="entry"/> or the home item.</summary>
    public EnvWritePlan Plan(string project, string stage, IReadOnlyList<EnvVariable> variables, EntryName? entry) =>
        Plan(project, stage, variables, entry, false);

    /// <summary>Plans writing <paramref name="variables"/> to the stage's home item, wherever the keys live now.</summary>
    public EnvWritePlan PlanAtHome(string project, string stage, IReadOnlyList<EnvVariable> variables) =>
        Plan(project, stage, variables, null, true);

    private EnvWritePlan Plan(string project, string stage, IReadOnlyList<EnvVariable> variables, EntryName? entry, bool atHome)
    {
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        string? refusal = null;
        if (!EnvConvention.IsValidProject(project, out var projectProblem)) refusal = projectProblem;
        else if (!EnvProfileNames.IsValid(stage, out var stageProblem)) refusal = stageProblem;
        else if (entry is not null && vault.Find(entry) is null) refusal = $"there is no item {Approval.ApprovalPrompt.Shown(entry)}";
        foreach (var variable in variables)
        {
            if (refusal is not null) break;
            if (!EnvConvention.IsValidKey(variable.Key, out var keyProblem)) refusal = keyProblem;
            else if (!values.TryAdd(variable.Key, variable.Value)) refusal = $"{variable.Key} is given twice";
        }

        ProjectTag.TryFor(project, stage, out var tag, out _);
        var home = HomeEntry(project, stage);
        if (refusal is not null)
            return new EnvWritePlan([], new Dictionary<string, string>()) { Refusal = refusal, Home = home, Tag = tag };

        var snapshot = vault.ReadEnvSnapshot();
        var catalog = ProjectCatalog.Read(snapshot);
        var members = EnvResolution.Members(snapshot, project, stage, out _).ToList();
        var keys = new List<EnvKeyWrite>();
        foreach (var variable in variables)
        {
            var holders = members.Where(member => string.Equals(member.Key, variable.Key, StringComparison.Ordinal)
                && (!atHome || member.Entry.Name == home) && (entry is null || member.Entry.Name == entry)).ToList();
            if (holders.Count > 1)
            {
                refusal = $"{variable.Key} is on more than one item ({string.Join(", ", holders.Select(holder => Approval.ApprovalPrompt.Shown(holder.Entry.Name)))})";
                break;
            }

            var target = holders.Count == 1 ? holders[0].Entry.Name : entry ?? home;
            var change = holders.Count == 0 ? EnvWriteChange.New
                : string.Equals(holders[0].Value, variable.Value, StringComparison.Ordinal) ? EnvWriteChange.Unchanged : EnvWriteChange.Replaces;
            keys.Add(new EnvKeyWrite(variable.Key, change, target, variable.Key) { AlsoIn = catalog.AlsoIn(target, project, stage) });
        }

        return new EnvWritePlan(refusal is null ? keys : [], values)
        {
            Home = home,
            Tag = tag,
            Refusal = refusal,
            CreatesHome = refusal is null && keys.Any(key => key.Change == EnvWriteChange.New && key.Entry == home) && vault.Find(home) is null,
        };
    }

    /// <summary>Writes <paramref name="plan"/>; false, with why, when it is refused or the vault has moved on from it.</summary>
    public bool TryApply(EnvWritePlan plan, out string message)
    {
        if (plan.Refusal is { } refusal)
        {
            message = refusal;
            return false;
        }

        if (plan.CreatesHome && plan.Home is { } home)
        {
            if (vault.Find(home) is not null)
            {
                message = $"{Approval.ApprovalPrompt.Shown(home)} was made meanwhile; nothing was written";
                return false;
            }

            vault.CreateEntry(new VaultEntry { Title = home.Title, GroupPath = home.GroupPath }, [], [plan.Tag!]);
        }

        foreach (var writes in plan.ToWrite)
        {
            if (!vault.SetFields(writes.Key, [.. writes.Select(write => new FieldWrite(write.Field, plan.Value(write.Key), true))]))
            {
                message = $"{Approval.ApprovalPrompt.Shown(writes.Key)} is no longer there";
                return false;
            }

            if (plan.Tag is { } tag && !(vault.Tags(writes.Key) ?? []).Any(held => ProjectTag.Read(held) is { Kind: ProjectTagKind.Member } read
                    && read.Project == ProjectTag.Read(tag).Project && read.Environment == ProjectTag.Read(tag).Environment))
                vault.AddTag(writes.Key, tag);
        }

        message = string.Empty;
        return true;
    }

    /// <summary>Removes <paramref name="key"/> from the stage: from <paramref name="entry"/> when named, else from the one item holding it.</summary>
    public EnvRemoval Remove(string project, string stage, string key, EntryName? entry)
    {
        var listing = EnvResolution.List(vault, project, stage);
        var matching = listing.Sources.Where(source => string.Equals(source.Key, key, StringComparison.Ordinal)
            && (entry is null || source.Entry == entry)).ToList();
        if (matching.Count == 0)
            return new EnvRemoval(EnvRemoveOutcome.NothingMatched, new EnvSource(key, entry ?? HomeEntry(project, stage)), null);
        if (matching.Count > 1)
            return new EnvRemoval(EnvRemoveOutcome.Ambiguous, matching[0],
                $"{key} is on more than one item ({string.Join(", ", matching.Select(source => Approval.ApprovalPrompt.Shown(source.Entry)))})");
        return vault.RemoveField(matching[0].Entry, key)
            ? new EnvRemoval(EnvRemoveOutcome.FieldRemoved, matching[0], null)
            : new EnvRemoval(EnvRemoveOutcome.Refused, matching[0], $"{key} could not be removed from {Approval.ApprovalPrompt.Shown(matching[0].Entry)}");
    }
}
