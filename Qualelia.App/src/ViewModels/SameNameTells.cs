/*
 * Puts a name to entries that share one (moved here from PromptViewModels.cs, unchanged, so the
 * item rows can use it while the prompt view models wait for their base class).
 */
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

// Puts a name to entries that share one: a username, or failing that a url, that no other entry of
// that name holds. An empty tell names nothing.
internal sealed class SameNameTells
{
    /// <summary>
    /// The key pairs an entry's id with its group's name, so one id can hold several tells; OfUuid
    /// refuses to choose between them.
    /// </summary>
    private readonly Dictionary<(string Uuid, EntryName Named), string> _tells = new();

    /// <summary>
    /// Instances come only from Of.
    /// </summary>
    private SameNameTells() { }

    internal static SameNameTells Of(IReadOnlyCollection<VaultEntry> entries)
    {
        var tells = new SameNameTells();
        // Only names held by two or more entries get tells. Entries with a unique name are absent
        // from the map.
        foreach (var named in entries.GroupBy(EntryName.Of).Where(static named => named.Count() > 1))
        {
            var usernames = CountsOf(named, static item => item.Username);
            var urls = CountsOf(named, static item => item.Url);
            foreach (var entry in named)
            {
                // Username comes first. For three "Mail" entries with usernames a, a, b and urls
                // x, y, y: the b entry gets "b", the first a entry gets "x", and the second a
                // entry gets "" because y is shared.
                var tell = OnlyThisOne(usernames, entry.Username) ?? OnlyThisOne(urls, entry.Url) ?? string.Empty;
                // Text is sanitised before it is stored. A repeated id under the same name
                // overwrites the earlier tell.
                tells._tells[(entry.Uuid, named.Key)] = DisplayTextSanitizer.Sanitize(tell).Text;
            }
        }

        return tells;
    }

    /// <summary>
    /// Null means the entry has no id or is not in a shared-name group. An empty string means it
    /// shares a name but nothing sets it apart.
    /// </summary>
    internal string? Of(EntryName item) =>
        item.Uuid is { } uuid && _tells.TryGetValue((uuid, item), out var tell) ? tell : null;

    // The tell of an entry known only by its id.
    internal string? OfUuid(string uuid)
    {
        // Taking two is enough to tell one match from several.
        var matches = _tells.Where(tell => string.Equals(tell.Key.Uuid, uuid, StringComparison.Ordinal))
            .Take(2).ToList();
        // Two entries with one id means the record repeated: its tell would belong to either.
        return matches.Count == 1 ? matches[0].Value : null;
    }

    /// <summary>
    /// A null or empty tell leaves the path unchanged; otherwise "Mail" becomes "Mail (b)".
    /// </summary>
    internal static string WithTell(string path, string tell) =>
        string.IsNullOrEmpty(tell) ? path : path + " (" + tell + ")";

    /// <summary>
    /// Counting is ordinal. Empty values are counted too, but OnlyThisOne never returns them.
    /// </summary>
    private static Dictionary<string, int> CountsOf(IEnumerable<VaultEntry> named, Func<VaultEntry, string> value)
    {
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var entry in named)
        {
            var held = value(entry);
            counts[held] = counts.GetValueOrDefault(held) + 1;
        }

        return counts;
    }

    /// <summary>
    /// The lookup cannot miss, because the counts were built from the same group as the value.
    /// </summary>
    private static string? OnlyThisOne(Dictionary<string, int> counts, string value) =>
        value.Length > 0 && counts[value] == 1 ? value : null;
}
