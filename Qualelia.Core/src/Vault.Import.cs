/*
 * Entries an import brings into the open vault: one read from another app's export (an
 * ImportedEntry, with its fields, tags, attachments, dated versions and times), or one copied whole
 * from a KeePass database opened as a source (LoadSource), under a new uuid and the name the plan
 * gave it. Neither saves; the import saves once when every entry is in.
 */
using KeePassLib;
using KeePassLib.Keys;
using KeePassLib.Security;
using Qualelia.Core.Import;

namespace Qualelia.Core;

public sealed partial class Vault
{
    /// <summary>Adds <paramref name="imported"/> at its name, making the groups it needs.</summary>
    internal void Import(ImportedEntry imported)
    {
        var entry = new PwEntry(true, true);
        Apply(entry, new VaultEntry
        {
            Title = imported.Name.Title, Username = imported.Username, Password = imported.Password,
            Url = imported.Url, Notes = imported.Notes, GroupPath = imported.Name.GroupPath,
        });
        foreach (var field in imported.Fields) Write(entry, field);
        entry.Tags = [.. imported.Tags.Distinct(StringComparer.Ordinal)];
        foreach (var attachment in imported.Attachments)
            entry.Binaries.Set(attachment.Name, new ProtectedBinary(false, attachment.Content.ToArray()));
        // Versions go in oldest first, each the entry as it is now with what the version held.
        foreach (var version in imported.History.OrderBy(version => version.Modified))
        {
            var old = entry.CloneDeep();
            old.History.Clear();
            if (version.Username is { } username) old.Strings.Set(PwDefs.UserNameField, new ProtectedString(false, username));
            if (version.Password is { } password) old.Strings.Set(PwDefs.PasswordField, new ProtectedString(true, password));
            if (version.Url is { } url) old.Strings.Set(PwDefs.UrlField, new ProtectedString(false, url));
            if (version.Notes is { } notes) old.Strings.Set(PwDefs.NotesField, new ProtectedString(false, notes));
            old.LastModificationTime = version.Modified.UtcDateTime;
            entry.History.Add(old);
        }
        if (imported.Created is { } created) entry.CreationTime = created.UtcDateTime;
        if (imported.Modified is { } modified) entry.LastModificationTime = modified.UtcDateTime;
        NoteProjectTags(entry);
        EnsureGroup(imported.Name.GroupPath).AddEntry(entry, true);
        Changed();
    }

    /// <summary>Copies <paramref name="source"/>, with its history, attachments and times, to <paramref name="name"/> under a new uuid.</summary>
    internal void Import(PwEntry source, EntryName name)
    {
        var copy = source.CloneDeep();
        copy.Uuid = new PwUuid(true);
        foreach (var old in copy.History) old.Uuid = copy.Uuid;
        copy.Strings.Set(PwDefs.TitleField, new ProtectedString(false, name.Title));
        NoteProjectTags(copy);
        EnsureGroup(name.GroupPath).AddEntry(copy, true);
        Changed();
    }

    /// <summary>A KeePass database read as an import's source, not held as a vault.</summary>
    /// <exception cref="InvalidMasterPasswordException">The key does not open the file.</exception>
    /// <exception cref="VaultException">The file is not a KeePass database, or is damaged.</exception>
    internal static PwDatabase LoadSource(string path, CompositeKey key)
    {
        var full = System.IO.Path.GetFullPath(path);
        return Load(File.ReadAllBytes(full), full, key);
    }
}
