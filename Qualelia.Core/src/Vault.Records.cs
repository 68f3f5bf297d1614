/*
 * The records qualelia keeps for itself inside the vault, as entries of reserved groups
 * (.qualelia/keys, .qualelia/browsers...): one field per record, written under a uuid derived
 * from the record's name so two devices writing the same record make one entry. Also which agent
 * created an item, and the "saved" reads that answer only when the open vault is what its file
 * holds.
 */
using KeePassLib;
using KeePassLib.Security;
using Qualelia.Core.Browser;

namespace Qualelia.Core;

public sealed partial class Vault
{
    private const string CreatedByKey = "qualelia.created-by";

    /// <summary>The records in <paramref name="groupPath"/> that hold <paramref name="field"/>: each entry's title and that field's value.</summary>
    public IEnumerable<ReservedRecord> ReadRecords(string groupPath, string field) =>
        Group(groupPath)?.Entries.Where(entry => entry.Strings.Exists(field))
            .Select(entry => new ReservedRecord(Title(entry), entry.Strings.ReadSafe(field))).ToList()
        ?? [];

    /// <summary>
    /// Writes one record's field, creating its entry under the uuid <paramref name="idOf"/> gives
    /// its path; false when the record already held that value.
    /// </summary>
    public bool WriteRecord(EntryName name, Func<string, Guid> idOf, string field, string value)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(idOf);
        var entry = Entry(name);
        if (entry is null)
        {
            entry = new PwEntry(true, true);
            var uuid = new PwUuid(idOf(name.GroupPath + "/" + name.Title).ToByteArray(true));
            if (Live.RootGroup.FindEntry(uuid, true) is null) entry.Uuid = uuid;
            entry.Strings.Set(PwDefs.TitleField, new ProtectedString(false, name.Title));
            EnsureGroup(name.GroupPath).AddEntry(entry, true);
        }
        else if (entry.Strings.Get(field)?.ReadString() == value)
        {
            return false;
        }
        entry.Strings.Set(field, new ProtectedString(true, value));
        entry.Touch(true);
        Changed();
        return true;
    }

    /// <summary>As <see cref="ReadRecords"/>, but only when the open vault is what its file holds (Current); otherwise says why.</summary>
    public SavedRead ReadSavedRecords(string groupPath, string field, out IEnumerable<ReservedRecord>? records)
    {
        var read = SavedReadState();
        records = read == SavedRead.Current ? ReadRecords(groupPath, field) : null;
        return read;
    }

    /// <summary>The login with <paramref name="uuid"/> as the file holds it; Current with a null login when there is none.</summary>
    public SavedRead ReadSavedLogin(string? uuid, out SavedLogin? saved)
    {
        saved = null;
        var read = SavedReadState();
        if (read != SavedRead.Current || uuid is null || ByUuid(uuid) is not { } entry || IsTrash(entry.ParentGroup!)) return read;
        saved = new SavedLogin(ToVaultEntry(entry), Fillable(entry.Strings.ReadSafe(PwDefs.UserNameField)),
            Fillable(entry.Strings.ReadSafe(PwDefs.PasswordField)));
        return read;
    }

    /// <summary>Every login a browser may be offered, as the file holds them.</summary>
    internal SavedRead ReadSavedBrowserItems(out IReadOnlyList<BrowserItem> items)
    {
        var read = SavedReadState();
        items = read != SavedRead.Current
            ? []
            : [.. AllEntries(false).Where(entry => !ReservedGroups.IsReserved(GroupPathOf(entry.ParentGroup!))
                    && entry.Strings.ReadSafe(PwDefs.UrlField).Length > 0)
                .Select(entry => new BrowserItem(NameOf(entry), entry.Strings.ReadSafe(PwDefs.UserNameField),
                    entry.Strings.ReadSafe(PwDefs.UrlField), entry.Expires ? Utc(entry.ExpiryTime) : null)
                {
                    Addresses = [.. entry.Strings.Where(pair => pair.Key.StartsWith("KP2A_URL", StringComparison.Ordinal))
                        .Select(pair => new KeyValuePair<string, string>(pair.Key, pair.Value.ReadString()))],
                })];
        return read;
    }

    /// <summary>The agent that created the entry, if one did.</summary>
    public string? AgentThatCreated(EntryName name) => Entry(name)?.CustomData.Get(CreatedByKey);

    /// <summary>Records that the agent <paramref name="clientLabel"/> created the entry.</summary>
    public void MarkAgentCreated(EntryName name, string clientLabel)
    {
        if (Entry(name) is not { } entry) return;
        entry.CustomData.Set(CreatedByKey, clientLabel);
        Changed();
    }

    private SavedRead SavedReadState() => SaveState().Status switch
    {
        VaultSaveStatus.Saved => SavedRead.Current,
        VaultSaveStatus.Unsaved or VaultSaveStatus.Failed => SavedRead.Unsaved,
        VaultSaveStatus.Unreadable => SavedRead.Unreadable,
        _ => SavedRead.ChangedOnDisk,
    };

    private static SavedValue Fillable(string value) =>
        value.Length == 0 ? new SavedValue(null, "is empty")
        : value.Contains('{') && value.Contains('}') ? new SavedValue(null, "holds a KeePass placeholder, which qualelia does not fill into a page")
        : new SavedValue(value, null);
}
