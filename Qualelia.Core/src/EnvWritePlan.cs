/*
 * A planned write of environment keys into a project's items: each key's change, the values to
 * write, and whether the project's home item has to be created and tagged first. A refused plan
 * carries its refusal and writes nothing.
 */
namespace Qualelia.Core;

/// <summary>What writing a set of keys into a project's environment will do.</summary>
public sealed record EnvWritePlan(IReadOnlyList<EnvKeyWrite> Keys, IReadOnlyDictionary<string, string> Values)
{
    /// <summary>The project's home item, where new keys go.</summary>
    public EntryName? Home { get; init; }

    /// <summary>Whether the home item is created (and tagged with <see cref="Tag"/>) by this plan.</summary>
    public bool CreatesHome { get; init; }

    /// <summary>The project tag the home item carries.</summary>
    public string? Tag { get; init; }

    /// <summary>Why nothing may be written, or null.</summary>
    public string? Refusal { get; init; }

    public IReadOnlyList<EnvKeyWrite> Created => [.. Keys.Where(static key => key.Change == EnvWriteChange.New)];

    public IReadOnlyList<EnvKeyWrite> Updated => [.. Keys.Where(static key => key.Change == EnvWriteChange.Replaces)];

    public IReadOnlyList<EnvKeyWrite> Unchanged => [.. Keys.Where(static key => key.Change == EnvWriteChange.Unchanged)];

    /// <summary>The keys that change, by the item they go into.</summary>
    public IEnumerable<IGrouping<EntryName, EnvKeyWrite>> ToWrite =>
        Keys.Where(static key => key.Change != EnvWriteChange.Unchanged).GroupBy(static key => key.Entry);

    public bool WritesAnything => Refusal is null && (CreatesHome || Keys.Any(static key => key.Change != EnvWriteChange.Unchanged));

    /// <summary>The value planned for <paramref name="key"/>.</summary>
    public string Value(string key) => Values[key];
}
