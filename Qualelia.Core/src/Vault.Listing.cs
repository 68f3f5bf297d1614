/*
 * Lists every entry's name, field names and tags, for project listings and the sidebar's counts.
 */
using KeePassLib;

namespace Qualelia.Core;

public sealed partial class Vault
{
    /// <summary>Each entry outside the recycle bin with the names of its non-empty fields and its tags.</summary>
    public IReadOnlyList<ListedEntry> ReadTags() =>
    [
        .. AllEntries(false).Select(entry => new ListedEntry(NameOf(entry),
            [.. entry.Strings.Where(pair => pair.Key != PwDefs.TitleField && !pair.Value.IsEmpty).Select(pair => pair.Key)],
            [.. entry.Tags])),
    ];
}
