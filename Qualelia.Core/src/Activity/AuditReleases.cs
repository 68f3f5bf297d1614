/*
 * Pairs an agent name with its reach predicate and holds four string-keyed maps; AuditReleases has
 * no logic of its own, so code in the assembly reads and writes the maps directly.
 */
namespace Qualelia.Core.Activity;

/// <summary>An agent's name plus the predicate that answers how far a release of the given fields of an entry reaches.</summary>
public sealed record AgentReach(string Agent, Func<EntryName, IReadOnlyList<string>, ExposureReach> Reach);

/// <summary>Per-agent release bookkeeping, kept by the view across poll readings: the client accesses seen per entry, by name and by item,
/// and when each entry was filled, by name and by item.</summary>
public sealed class AuditReleases
{
    /// <summary>
    /// Outer keys compare ordinally, so names that differ only in case stay distinct.
    /// </summary>
    internal Dictionary<string, Dictionary<string, ClientAccess>> ByName { get; } = new(StringComparer.Ordinal);
    internal Dictionary<string, Dictionary<string, ClientAccess>> ByItem { get; } = new(StringComparer.Ordinal);
    internal Dictionary<string, DateTimeOffset> FilledByName { get; } = new(StringComparer.Ordinal);
    internal Dictionary<string, DateTimeOffset> FilledByItem { get; } = new(StringComparer.Ordinal);
}
