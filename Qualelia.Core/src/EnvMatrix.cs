/*
 * Builds a per-key grid comparing a project's resolved variables across every environment the
 * catalog lists for it, and holds the records for a paste import plan. Build reads one snapshot
 * and resolves each profile once, recording each key's value, the items that supply it, and any
 * problems for that key. It then turns the union of keys into sorted rows, with one cell per
 * profile in catalog order. A cell is Missing when the profile lacks the key, Unusable when
 * resolution reported a problem for it, and Set otherwise. A Set cell lists the other usable
 * profiles that hold the identical value.
 */
using System.Collections.ObjectModel;

namespace Qualelia.Core;

public sealed record EnvMatrix(string Project,
    IReadOnlyList<EnvProfileInfo> Profiles,
    IReadOnlyList<EnvMatrixRow> Rows)
{
    /// <summary>
    /// The snapshot and clock are read once here, so every profile is resolved against the same
    /// state and the same instant.
    /// </summary>
    public static EnvMatrix Build(Vault vault, string project, TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(clock);
        return Build(vault.ReadEnvSnapshot(), project, clock.GetUtcNow());
    }

    internal static EnvMatrix Build(EnvSnapshot snapshot, string project, DateTimeOffset now)
    {
        // An unknown project yields no profiles and therefore no rows. Project names match
        // ordinally, so a name that differs only in case finds nothing.
        IReadOnlyList<EnvProfileInfo> profiles = ProjectCatalog.Read(snapshot)
            .Projects.FirstOrDefault(listing => string.Equals(listing.Name, project, StringComparison.Ordinal))
            ?.Environments.Select(environment =>
                new EnvProfileInfo(environment.Name, environment.IsProtected)).ToList()
            ?? [];

        var held = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
        // Every item supplying a key in a profile is kept in resolution order, so a key provided
        // by two items lists both.
        var holders = new Dictionary<(string Profile, string Key), List<EntryName>>();
        var problems = new Dictionary<(string Profile, string Key), string>();
        foreach (EnvProfileInfo profile in profiles)
        {
            EnvResolved resolved = EnvResolution.Resolve(snapshot, project, profile.Name, null, now, out IReadOnlyList<EnvMember> members);
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (EnvMember member in members)
            {
                // When several members share a key, the later one overwrites the earlier value.
                values[member.Key] = member.Value;
                if (!holders.TryGetValue((profile.Name, member.Key), out List<EntryName>? sources))
                {
                    sources = [];
                    holders[(profile.Name, member.Key)] = sources;
                }
                sources.Add(member.Entry.Name);
            }
            // Several problems for one key are joined with "; ", so reasons "a" and "b" become "a;
            // b".
            foreach (IGrouping<string, EnvProblem> group in resolved.Problems.GroupBy(problem => problem.Key, StringComparer.Ordinal))
            {
                problems[(profile.Name, group.Key)] =
                    string.Join("; ", group.Select(problem => problem.Reason));
            }
            held[profile.Name] = values;
        }

        // Rows come from the ordinal-sorted union of keys over all profiles, so a key held by only
        // one profile still gets a row and shows Missing elsewhere.
        List<EnvMatrixRow> rows = held.Values.SelectMany(values => values.Keys)
            .Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal).Select(key =>
            {
                var cells = new List<EnvCell>();
                cells.AddRange(profiles.Select(profile =>
                {
                    if (!held[profile.Name].TryGetValue(key, out string? value))
                    {
                        return new EnvCell(profile.Name, EnvCellState.Missing, null, []);
                    }
                    // A value in held means at least one member also added a holders entry for the
                    // same profile and key, so this lookup finds it.
                    List<EntryName> providers = holders[(profile.Name, key)];
                    // A problem outranks a resolved value: the cell is Unusable and lists no
                    // agreeing profiles.
                    if (problems.TryGetValue((profile.Name, key), out string? reason))
                    {
                        return new EnvCell(profile.Name, EnvCellState.Unusable, reason, [])
                        { Sources = providers };
                    }
                    // Agreement needs exact ordinal equality and skips this profile and any
                    // profile whose cell is Unusable. With dev and prod at "1" and test at "2",
                    // dev agrees with [prod].
                    List<string> agrees = profiles.Where(other => !string.Equals(other.Name, profile.Name, StringComparison.Ordinal)
                        && !problems.ContainsKey((other.Name, key))
                        && held[other.Name].TryGetValue(key, out string? otherValue)
                        && string.Equals(otherValue, value, StringComparison.Ordinal))
                        .Select(other => other.Name).ToList();
                    return new EnvCell(profile.Name, EnvCellState.Set, null, agrees)
                    { Sources = providers };
                }));
                return new EnvMatrixRow(key, new ReadOnlyCollection<EnvCell>(cells));
            }).ToList();
        return new EnvMatrix(project, profiles, rows);
    }

    /// <summary>
    /// Returns null when no row has exactly this key.
    /// </summary>
    public EnvMatrixRow? Row(string key) => Rows.FirstOrDefault(row =>
        string.Equals(row.Key, key, StringComparison.Ordinal));
}

public sealed record EnvPasteRow(string Key, int Line, EnvPasteChange Change, string Reason)
{
    public IReadOnlyList<ProjectMembership> AlsoIn { get; init; } = [];
    public EntryName? Entry { get; init; }

    /// <summary>
    /// Equality is written out because the default record equality compares AlsoIn by reference;
    /// here its elements are compared in order.
    /// </summary>
    public bool Equals(EnvPasteRow? other) =>
        other is not null && string.Equals(Key, other.Key, StringComparison.Ordinal)
        && Line == other.Line && Change == other.Change
        && string.Equals(Reason, other.Reason, StringComparison.Ordinal)
        && AlsoIn.SequenceEqual(other.AlsoIn) && Entry == other.Entry;

    /// <summary>
    /// Hashing only AlsoIn.Count stays consistent with Equals, since equal sequences have equal
    /// counts.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Key, Line, Change, Reason, AlsoIn.Count, Entry);
}

public sealed class EnvPastePlan
{
    internal EnvPastePlan(IReadOnlyList<EnvPasteRow> rows, IReadOnlyList<DotEnvNote> notes, EnvWritePlan write, string? refusal)
    {
        Rows = rows;
        Notes = notes;
        Write = write;
        Refusal = refusal;
    }

    public IReadOnlyList<EnvPasteRow> Rows { get; }
    public IReadOnlyList<DotEnvNote> Notes { get; }
    public EnvWritePlan Write { get; }
    public string? Refusal { get; }
    /// <summary>
    /// A refusal blocks writing even when the write plan has changes.
    /// </summary>
    public bool WritesAnything => Refusal is null && Write.WritesAnything;
    /// <summary>
    /// This is driven by individual rows and is separate from the plan-level Refusal.
    /// </summary>
    public bool RefusesAny => Rows.Any(row => row.Change == EnvPasteChange.Refused);
}
