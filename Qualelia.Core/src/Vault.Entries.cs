/*
 * Entries of the open vault: finding and listing them by group path and title, creating, updating,
 * renaming and moving them, the recycle bin (trash, restore, purge) and permanent deletion,
 * expiry, times, and history (revisions, newest first, and restoring one). Every change to an
 * entry's content keeps its former state in the entry's history first.
 */
using System.Globalization;
using KeePassLib;
using KeePassLib.Security;

namespace Qualelia.Core;

public sealed partial class Vault
{
    private const string RecycleBinName = "Recycle Bin";
    private const string TrashedFromKey = "qualelia.trashed-from";
    private const string KindKey = "qualelia.kind";
    private const string DeletedKey = "qualelia.deleted";

    /// <summary>Whether a new entry may be given <paramref name="name"/>.</summary>
    public static bool IsCreatable(EntryName name, out string reason)
    {
        ArgumentNullException.ThrowIfNull(name);
        reason = name.Title.Trim().Length == 0 ? "an item needs a title"
            : name.Title.Any(char.IsControl) ? "an item's title holds no control characters"
            : ReservedGroups.IsReserved(name.GroupPath) ? $"'{ReservedGroups.Root}' holds qualelia's own records, not items"
            : name.GroupPath.Length > 0 && name.GroupPath.Split('/').Any(part => part.Trim().Length == 0)
                ? "a group in the item's path has no name"
            : name.GroupPath.Split('/')[0] == RecycleBinName ? "items are not created in the recycle bin"
            : string.Empty;
        return reason.Length == 0;
    }

    /// <summary>The entry named <paramref name="name"/>, or null.</summary>
    public VaultEntry? Find(EntryName name) => Entry(name) is { } entry ? ToVaultEntry(entry) : null;

    /// <summary>The entry at <paramref name="path"/> ("group/sub/title"), or null.</summary>
    public VaultEntry? Find(string path) => Find(EntryName.Parse(path));

    /// <summary>Every entry, in vault order; the recycle bin's only when asked.</summary>
    public IEnumerable<VaultEntry> ReadEntries(bool includeTrash = false) =>
        AllEntries(includeTrash).Select(ToVaultEntry).ToList();

    /// <summary>Every group's path (the root excluded); the recycle bin's only when asked.</summary>
    public IReadOnlyList<string> ReadGroupPaths(bool includeTrash = false) =>
        [.. Live.RootGroup.GetGroups(true).Where(group => includeTrash || !IsTrash(group)).Select(GroupPathOf)];

    /// <summary>Creates <paramref name="entry"/> at its group path, making the groups it needs.</summary>
    public void CreateEntryAtPath(VaultEntry entry) => CreateEntry(entry, [], []);

    /// <summary>Creates <paramref name="entry"/> with custom fields and tags.</summary>
    /// <exception cref="VaultException">An entry of that name already exists.</exception>
    public void CreateEntry(VaultEntry entry, IReadOnlyList<FieldWrite> fields, IReadOnlyList<string> tags)
    {
        ArgumentNullException.ThrowIfNull(entry);
        var name = EntryName.Of(entry);
        if (Entry(name) is not null)
            throw new VaultException($"'{entry.Path}' already exists.");
        var created = new PwEntry(true, true);
        if (entry.Uuid is { Length: 32 } hex && Live.RootGroup.FindEntry(new PwUuid(Convert.FromHexString(hex)), true) is null)
            created.Uuid = new PwUuid(Convert.FromHexString(hex));
        Apply(created, entry);
        foreach (var write in fields) Write(created, write);
        created.Tags = [.. tags.Distinct(StringComparer.Ordinal)];
        NoteProjectTags(created);
        EnsureGroup(entry.GroupPath).AddEntry(created, true);
        Changed();
    }

    /// <summary>Replaces the standard fields, expiry, title and group of the entry named <paramref name="name"/>.</summary>
    public bool UpdateEntry(EntryName name, VaultEntry updated)
    {
        ArgumentNullException.ThrowIfNull(updated);
        if (Entry(name) is not { } entry) return false;
        if (ToVaultEntry(entry) with { Uuid = null } == updated with { Uuid = null }) return true;
        Backup(entry);
        Apply(entry, updated);
        if (!string.Equals(GroupPathOf(entry.ParentGroup!), updated.GroupPath, StringComparison.Ordinal))
            Move(entry, EnsureGroup(updated.GroupPath));
        entry.Touch(true);
        Changed();
        return true;
    }

    /// <summary>Updates the entry <paramref name="updated"/> names, by its uuid when it carries one.</summary>
    public bool UpdateEntry(VaultEntry updated)
    {
        ArgumentNullException.ThrowIfNull(updated);
        var name = updated.Uuid is { } uuid && EntryNameOf(uuid) is { } held ? held : EntryName.Of(updated);
        return UpdateEntry(name, updated);
    }

    /// <summary>Moves the entry at <paramref name="path"/> to the recycle bin, or deletes it when the vault keeps none.</summary>
    public DeletionOutcome RemoveEntry(string path) => RemoveEntry(EntryName.Parse(path), out _);

    /// <summary>Moves the entry to the recycle bin, or deletes it when the vault keeps none or it is already there.</summary>
    public DeletionOutcome RemoveEntry(EntryName name) => RemoveEntry(name, out _);

    /// <summary>As <see cref="RemoveEntry(EntryName)"/>, giving the recycled entry's id.</summary>
    public DeletionOutcome RemoveEntry(EntryName name, out RecycledEntryId recycled)
    {
        recycled = default;
        if (Entry(name) is not { } entry) return DeletionOutcome.NothingMatched;
        if (!Live.RecycleBinEnabled || IsTrash(entry.ParentGroup!))
        {
            Delete(entry);
            return DeletionOutcome.DeletedPermanently;
        }
        entry.CustomData.Set(TrashedFromKey, GroupPathOf(entry.ParentGroup!));
        Move(entry, RecycleBin());
        recycled = new RecycledEntryId(entry.Uuid.ToHexString());
        Changed();
        return DeletionOutcome.Recycled;
    }

    /// <summary>Deletes for good an entry that <see cref="RemoveEntry(EntryName, out RecycledEntryId)"/> sent to the recycle bin.</summary>
    public void PurgeRecycled(RecycledEntryId recycled)
    {
        if (recycled.Uuid is null || ByUuid(recycled.Uuid) is not { } entry || !IsTrash(entry.ParentGroup!)) return;
        Delete(entry);
    }

    /// <summary>Deletes the entry for good, wherever it is.</summary>
    public bool DeleteForGood(EntryName name)
    {
        if (Entry(name) is not { } entry) return false;
        Delete(entry);
        return true;
    }

    /// <summary>The group a trashed entry was deleted from, or null when it is not in the trash.</summary>
    public string? TrashedFrom(EntryName trashed) => Entry(trashed)?.CustomData.Get(TrashedFromKey);

    /// <summary>When a trashed entry went to the trash (its last move), or null when it is not in the trash.</summary>
    public DateTimeOffset? TrashedAt(EntryName trashed) =>
        Entry(trashed) is { } entry && IsTrash(entry.ParentGroup!) ? Utc(entry.LocationChanged) : null;

    /// <summary>Moves an entry out of the recycle bin to the group it was removed from (or the root when that is gone).</summary>
    public RestoreOutcome RestoreEntry(EntryName trashed)
    {
        if (Entry(trashed) is not { } entry || !IsTrash(entry.ParentGroup!)) return RestoreOutcome.NothingMatched;
        var from = entry.CustomData.Get(TrashedFromKey) ?? string.Empty;
        var home = Group(from);
        var target = home ?? Live.RootGroup;
        if (target.Entries.Any(other => Title(other) == Title(entry))) return RestoreOutcome.DestinationOccupied;
        entry.CustomData.Remove(TrashedFromKey);
        Move(entry, target);
        Changed();
        return home is null && from.Length > 0 ? RestoreOutcome.RestoredToRoot : RestoreOutcome.Restored;
    }

    /// <summary>Gives the entry a new title in its group.</summary>
    public OrganizeOutcome RenameEntry(EntryName name, string newTitle, out EntryName? renamed)
    {
        renamed = null;
        if (Entry(name) is not { } entry) return OrganizeOutcome.NothingMatched;
        if (!IsCreatable(new EntryName(name.GroupPath, newTitle), out _) && !ReservedGroups.IsReserved(name.GroupPath))
            return OrganizeOutcome.NameRefused;
        if (string.Equals(newTitle, name.Title, StringComparison.Ordinal)) return OrganizeOutcome.DestinationUnchanged;
        if (entry.ParentGroup!.Entries.Any(other => Title(other) == newTitle)) return OrganizeOutcome.DestinationOccupied;
        Backup(entry);
        entry.Strings.Set(PwDefs.TitleField, new ProtectedString(false, newTitle));
        entry.Touch(true);
        Changed();
        renamed = new EntryName(name.GroupPath, newTitle) { Uuid = entry.Uuid.ToHexString() };
        return OrganizeOutcome.Renamed;
    }

    /// <summary>Gives the group at <paramref name="groupPath"/> a new name under the same parent.</summary>
    public GroupOutcome RenameGroup(string groupPath, string newName, out string? renamedPath)
    {
        renamedPath = null;
        if (groupPath.Length == 0 || Group(groupPath) is not { } group) return GroupOutcome.NothingMatched;
        if (!VaultNameRules.IsValidName(newName, "the name", out _)) return GroupOutcome.NameRefused;
        var parent = group.ParentGroup!;
        var parentPath = GroupPathOf(parent);
        var path = parentPath.Length == 0 ? newName : parentPath + "/" + newName;
        if (ReservedGroups.IsReserved(path) != ReservedGroups.IsReserved(groupPath) || IsTrash(group)) return GroupOutcome.NameReserved;
        if (string.Equals(group.Name, newName, StringComparison.Ordinal)) return GroupOutcome.DestinationUnchanged;
        if (parent.Groups.Any(other => other.Name == newName)) return GroupOutcome.DestinationOccupied;
        group.Name = newName;
        group.Touch(true);
        Changed();
        renamedPath = path;
        return GroupOutcome.Renamed;
    }

    /// <summary>The entry's uuid as 32 hex digits, or null.</summary>
    public string? EntryUuid(EntryName name) => Entry(name)?.Uuid.ToHexString();

    /// <summary>The name of the entry with <paramref name="uuid"/>, carrying that uuid, or null.</summary>
    public EntryName? EntryNameOf(string uuid) =>
        ByUuid(uuid) is { } entry ? NameOf(entry) : null;

    /// <summary>Sets the entry to expire at <paramref name="expires"/>.</summary>
    public bool SetExpiry(EntryName name, DateTimeOffset expires)
    {
        if (Entry(name) is not { } entry) return false;
        Backup(entry);
        entry.Expires = true;
        entry.ExpiryTime = expires.UtcDateTime;
        entry.Touch(true);
        Changed();
        return true;
    }

    /// <summary>When the entry was created and last modified, or null.</summary>
    public EntryTimes? ReadTimes(EntryName name) =>
        Entry(name) is { } entry ? new EntryTimes(Utc(entry.CreationTime), Utc(entry.LastModificationTime)) : null;

    /// <summary>The entry's former states, newest first (index 0 is the state just before the current one), or null.</summary>
    public IReadOnlyList<EntryRevision>? ReadHistory(EntryName name)
    {
        if (Entry(name) is not { } entry) return null;
        var history = entry.History.CloneShallowToList();
        return
        [
            .. history.AsEnumerable().Reverse().Select((state, index) => new EntryRevision(index,
                DateTime.SpecifyKind(state.LastModificationTime, DateTimeKind.Utc),
                ToVaultEntry(state, GroupPathOf(entry.ParentGroup!)), [.. state.Tags], CustomFields(state))),
        ];
    }

    /// <summary>Makes revision <paramref name="index"/> (as <see cref="ReadHistory"/> numbers them) current; the current state goes into history.</summary>
    public bool RestoreRevision(EntryName name, int index)
    {
        if (Entry(name) is not { } entry || index < 0 || index >= entry.History.UCount) return false;
        entry.RestoreFromBackup(entry.History.UCount - 1 - (uint)index, Live);
        entry.Touch(true);
        Changed();
        return true;
    }

    // ---- the tree ----

    private IEnumerable<PwEntry> AllEntries(bool includeTrash) =>
        Live.RootGroup.GetEntries(true).Where(entry => includeTrash || !IsTrash(entry.ParentGroup!));

    private PwEntry? Entry(EntryName name)
    {
        ArgumentNullException.ThrowIfNull(name);
        return Group(name.GroupPath)?.Entries.FirstOrDefault(entry => Title(entry) == name.Title);
    }

    private PwEntry? ByUuid(string uuid) =>
        uuid.Length == 32 && uuid.All(Uri.IsHexDigit)
            ? Live.RootGroup.FindEntry(new PwUuid(Convert.FromHexString(uuid)), true)
            : null;

    private PwGroup? Group(string groupPath)
    {
        var group = Live.RootGroup;
        if (groupPath.Length == 0) return group;
        foreach (var part in groupPath.Split('/'))
        {
            group = group.Groups.FirstOrDefault(child => child.Name == part);
            if (group is null) return null;
        }
        return group;
    }

    private PwGroup EnsureGroup(string groupPath)
    {
        var group = Live.RootGroup;
        if (groupPath.Length == 0) return group;
        foreach (var part in groupPath.Split('/'))
        {
            var child = group.Groups.FirstOrDefault(existing => existing.Name == part);
            if (child is null)
            {
                child = new PwGroup(true, true, part, PwIcon.Folder);
                group.AddGroup(child, true);
            }
            group = child;
        }
        return group;
    }

    private string GroupPathOf(PwGroup group)
    {
        var parts = new List<string>();
        for (var at = group; at is not null && !ReferenceEquals(at, Live.RootGroup); at = at.ParentGroup)
            parts.Add(at.Name);
        parts.Reverse();
        return string.Join('/', parts);
    }

    private PwGroup RecycleBin()
    {
        if (Live.RecycleBinUuid is { } uuid && !uuid.Equals(PwUuid.Zero) && Live.RootGroup.FindGroup(uuid, true) is { } bin)
            return bin;
        bin = new PwGroup(true, true, RecycleBinName, PwIcon.TrashBin);
        Live.RootGroup.AddGroup(bin, true);
        Live.RecycleBinUuid = bin.Uuid;
        return bin;
    }

    private bool IsTrash(PwGroup group)
    {
        var uuid = Live.RecycleBinUuid;
        if (uuid is null || uuid.Equals(PwUuid.Zero)) return false;
        for (var at = group; at is not null; at = at.ParentGroup)
            if (at.Uuid.Equals(uuid)) return true;
        return false;
    }

    private static void Move(PwEntry entry, PwGroup target)
    {
        entry.ParentGroup?.Entries.Remove(entry);
        target.AddEntry(entry, true);
        entry.LocationChanged = DateTime.UtcNow;
    }

    private void Delete(PwEntry entry)
    {
        entry.ParentGroup?.Entries.Remove(entry);
        RecordDeletion(entry.Uuid, DateTime.UtcNow);
        Changed();
    }

    /// <summary>Deleted entries' uuids with the time of deletion, kept so a merge does not bring them back.</summary>
    private Dictionary<string, DateTime> Deletions(PwDatabase db)
    {
        var map = new Dictionary<string, DateTime>(StringComparer.Ordinal);
        foreach (var item in (db.CustomData.Get(DeletedKey) ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = item.Split('@');
            if (parts.Length == 2 && long.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var ticks))
                map[parts[0]] = new DateTime(ticks, DateTimeKind.Utc);
        }
        return map;
    }

    private void RecordDeletion(PwUuid uuid, DateTime at)
    {
        var map = Deletions(Live);
        map[uuid.ToHexString()] = at;
        WriteDeletions(map);
    }

    private void WriteDeletions(Dictionary<string, DateTime> map) =>
        Live.CustomData.Set(DeletedKey, string.Join(';', map.Select(item =>
            item.Key + "@" + item.Value.Ticks.ToString(CultureInfo.InvariantCulture))));

    /// <summary>Keeps the entry's current state in its history, within the vault's limits, once until the next save.</summary>
    private void Backup(PwEntry entry)
    {
        if (_backedUp.Add(entry.Uuid)) entry.CreateBackup(Live);
    }

    /// <summary>The entries whose state before the unsaved changes is already in their history.</summary>
    private readonly HashSet<PwUuid> _backedUp = [];

    private static string Title(PwEntry entry) => entry.Strings.ReadSafe(PwDefs.TitleField);

    private EntryName NameOf(PwEntry entry) =>
        new(GroupPathOf(entry.ParentGroup!), Title(entry)) { Uuid = entry.Uuid.ToHexString() };

    private VaultEntry ToVaultEntry(PwEntry entry) => ToVaultEntry(entry, GroupPathOf(entry.ParentGroup!));

    private static VaultEntry ToVaultEntry(PwEntry entry, string groupPath) => new()
    {
        Title = Title(entry),
        Username = entry.Strings.ReadSafe(PwDefs.UserNameField),
        Password = entry.Strings.ReadSafe(PwDefs.PasswordField),
        Url = entry.Strings.ReadSafe(PwDefs.UrlField),
        Notes = entry.Strings.ReadSafe(PwDefs.NotesField),
        GroupPath = groupPath,
        Expires = entry.Expires ? Utc(entry.ExpiryTime) : null,
        Uuid = entry.Uuid.ToHexString(),
        Kind = Enum.TryParse(entry.CustomData.Get(KindKey), out ItemKind kind) ? kind : ItemKind.None,
    };

    /// <summary>Writes a VaultEntry's standard fields, expiry and kind onto a KeePass entry.</summary>
    private static void Apply(PwEntry entry, VaultEntry from)
    {
        void Set(string field, string value, bool protect)
        {
            if (value.Length == 0 && !entry.Strings.Exists(field) && field != PwDefs.TitleField) return;
            entry.Strings.Set(field, new ProtectedString(protect, value));
        }
        Set(PwDefs.TitleField, from.Title, false);
        Set(PwDefs.UserNameField, from.Username, false);
        Set(PwDefs.PasswordField, from.Password, true);
        Set(PwDefs.UrlField, from.Url, false);
        Set(PwDefs.NotesField, from.Notes, false);
        entry.Expires = from.Expires is not null;
        entry.ExpiryTime = from.Expires?.UtcDateTime ?? entry.ExpiryTime;
        if (from.Kind != ItemKind.None) entry.CustomData.Set(KindKey, from.Kind.ToString());
    }

    private static DateTimeOffset Utc(DateTime time) => new(DateTime.SpecifyKind(time, DateTimeKind.Utc));
}
