/*
 * The small records a vault hands out and takes in: a custom field and a write to one, an entry's
 * times, the id of an entry sent to the recycle bin, a reserved record, the save state, a login
 * read as the file holds it, and the env snapshot that project listings and resolution read.
 */
namespace Qualelia.Core;

/// <summary>One custom field of an entry.</summary>
/// <param name="Name">The field's name.</param>
/// <param name="IsProtected">Whether the vault keeps it protected in memory and hidden on screen.</param>
public sealed record EntryField(string Name, bool IsProtected)
{
    /// <summary>The field's value.</summary>
    public string Value { get; init; } = string.Empty;

    /// <summary>Whether qualelia leaves the field as it is: its name is not one FieldNameRules accepts.</summary>
    public bool IsReadOnly { get; init; }
}

/// <summary>A write to one custom field: a null value removes it; a null Protect keeps the field's protection (new fields are protected).</summary>
public sealed record FieldWrite(string Name, string? Value, bool? Protect = null);

/// <summary>When an entry was created and last modified.</summary>
public sealed record EntryTimes(DateTimeOffset Created, DateTimeOffset Modified);

/// <summary>An entry moved to the recycle bin, by its uuid, so it can be purged from there.</summary>
public readonly record struct RecycledEntryId(string Uuid);

/// <summary>A record qualelia keeps in a reserved group: the entry's title and one field's value.</summary>
public sealed record ReservedRecord(string Title, string Value);

/// <summary>How the open vault stands against its file.</summary>
/// <param name="Status">Saved, unsaved, changed on disk, in conflict, unreadable, or failed.</param>
/// <param name="File">The file's facts as last read or written, if any.</param>
public sealed record VaultSaveState(VaultSaveStatus Status, VaultFileFacts? File);

/// <summary>A value of a login read for a browser, or why it is withheld.</summary>
public sealed record SavedValue(string? Value, string? Refusal);

/// <summary>A login as the vault's file holds it.</summary>
public sealed record SavedLogin(VaultEntry Entry, SavedValue Username, SavedValue Password);

/// <summary>Every entry's name, tags and values at one moment, read once for project listings and env resolution.</summary>
public sealed record EnvSnapshot(IReadOnlyList<EnvSnapshotEntry> Entries);

/// <summary>One entry of an env snapshot.</summary>
public sealed record EnvSnapshotEntry(
    EntryName Name,
    IReadOnlyList<string> Tags,
    IReadOnlyDictionary<string, string> Values,
    IReadOnlyList<EntryField> Fields,
    DateTimeOffset? Expires);

/// <summary>Groups qualelia keeps for itself inside a vault.</summary>
public static class ReservedGroups
{
    /// <summary>The top group of qualelia's own records.</summary>
    public const string Root = ".qualelia";

    /// <summary>Whether <paramref name="groupPath"/> is one of qualelia's own groups.</summary>
    public static bool IsReserved(string groupPath) =>
        string.Equals(groupPath, Root, StringComparison.Ordinal)
        || groupPath.StartsWith(Root + "/", StringComparison.Ordinal);
}
