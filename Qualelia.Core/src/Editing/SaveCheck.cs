/*
 * Describes one save as checked before the person confirms it, so the check repeated at writing
 * time can be compared with what the person saw.
 */
using System;
using System.Collections.Generic;

namespace Qualelia.Core.Editing;

/// <summary>
/// What saving a value would do, as shown to the person before it happens.
/// </summary>
public sealed record SaveCheck
{
    public EditRefusal? Refusal { get; init; }

    public EntryName? Holder { get; init; }

    public IReadOnlyList<string> HolderTags { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Creates and Replaces are compared by Matches. HolderTags is not, so a change of tags alone
    /// is never a conflict.
    /// </summary>
    public bool Creates { get; init; }

    public bool Replaces { get; init; }

    /// <summary>
    /// True when both checks were accepted and describe the same act on the same holder.
    /// </summary>
    internal bool Matches(SaveCheck other) =>
        Refusal is null && other.Refusal is null
        && Creates == other.Creates && Replaces == other.Replaces
        && Holder is { } holder && other.Holder is { } otherHolder && holder.Equals(otherHolder);
}
