/*
 * Names the entries an edit touches, or all of them through the shared Everything instance.
 * Everything's Entries list is empty, so IsEverything must be checked first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualelia.Core;

/// <summary>
///     Which entries an edit touches: a named set, or everything.
/// </summary>
public sealed class VaultEdit
{
    private VaultEdit(IReadOnlyList<EntryName> entries, bool everything)
    {
        Entries = entries;
        IsEverything = everything;
    }

    public IReadOnlyList<EntryName> Entries { get; }

    public bool IsEverything { get; }

    public static VaultEdit Of(params IEnumerable<EntryName> names)
    {
        ArgumentNullException.ThrowIfNull(names);
        // OfType drops null names and Distinct drops repeats. An empty input yields an edit that
        // touches nothing, not one that touches everything.
        return new VaultEdit([.. names.OfType<EntryName>().Distinct()], false);
    }

    public static VaultEdit Everything { get; } = new(Array.Empty<EntryName>(), true);
}
