/*
 * Surfaces the project tag losses the vault has already recorded, hiding those of entries whose
 * group path is reserved. Detecting a loss and pinning its instant happen inside the vault, so
 * repeated scans give the same Key for the same loss.
 */
using System.Globalization;

namespace Qualelia.Core.Recommendations;

/// <summary>A project tag one entry carried earlier and no longer does. The tray tells its user
/// this has happened.</summary>
/// <param name="Entry">The entry's place in the vault.</param>
/// <param name="EntryUuid">The entry's identifier.</param>
/// <param name="Tag">The project tag that was removed.</param>
/// <param name="Project">The project it asserted.</param>
/// <param name="Environment">How the entry is marked in that project, if it ever was.</param>
/// <param name="Protects">Whether the entry was protected under the project.</param>
/// <param name="LostUtc">When the disappearance was first noticed, pinned per tag.</param>
public sealed record LostProjectTag(EntryName Entry, string EntryUuid, string Tag, string Project,
    string? Environment, bool Protects, DateTime LostUtc)
{
    /// <summary>An identity for this loss: the tag and the instant its loss was first recorded,
    /// in round-trip format.</summary>
    public string Key => string.Create(CultureInfo.InvariantCulture, $"{Tag}@{LostUtc:O}");
}

/// <summary>Finds project tags that have been lost.</summary>
public static class LostProjectTagCheck
{
    /// <summary>The vault's recorded losses, leaving out entries filed inside a reserved group:
    /// their losses stay on record in the vault but are not surfaced.</summary>
    public static IReadOnlyList<LostProjectTag> Scan(Vault vault)
    {
        ArgumentNullException.ThrowIfNull(vault);
        // Filtering only narrows what is shown and removes nothing from the vault; the spread
        // copies the matches into a new collection, so later vault changes need a new Scan.
        return [.. vault.ReadLostProjectTags().Where(lost => !ReservedGroups.IsReserved(lost.Entry.GroupPath))];
    }
}
