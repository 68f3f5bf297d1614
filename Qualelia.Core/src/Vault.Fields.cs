/*
 * An entry's custom fields, tags and attachments. Each change keeps the entry's former state in
 * its history first; the attachment calls say through "kept" whether that former state survived
 * the vault's history limits.
 */
using KeePassLib;
using KeePassLib.Security;
using Qualelia.Core.Totp;

namespace Qualelia.Core;

public sealed partial class Vault
{
    private const string NeedsUpdateTag = "needs-update";
    private const string NeedsUpdateSinceKey = "qualelia.needs-update-since";

    /// <summary>The entry's custom fields, or null when there is no such entry.</summary>
    public IReadOnlyList<EntryField>? Fields(EntryName name) => Entry(name) is { } entry ? CustomFields(entry) : null;

    /// <summary>The entry's one-time code, read from the fields that define it; null when it has none or they are refused.</summary>
    internal TotpSpec? TotpSpecOf(EntryName name)
    {
        var fields = (Fields(name) ?? []).Where(field => TotpSpec.IsSourceField(field.Name)).ToDictionary(field => field.Name, field => field.Value, StringComparer.Ordinal);
        return fields.Count == 0 ? null : TotpSpec.Read(fields, out _);
    }

    /// <summary>Writes custom fields (a null value removes one); false when there is no such entry.</summary>
    public bool SetFields(EntryName name, IReadOnlyList<FieldWrite> fields)
    {
        ArgumentNullException.ThrowIfNull(fields);
        if (Entry(name) is not { } entry) return false;
        var changes = fields.Where(write => entry.Strings.Get(write.Name) is var held
            && (write.Value is null ? held is not null
                : held is null || held.ReadString() != write.Value || write.Protect is { } p && p != held.IsProtected)).ToList();
        if (changes.Count == 0) return true;
        Backup(entry);
        foreach (var write in changes) Write(entry, write);
        entry.Touch(true);
        Changed();
        return true;
    }

    /// <summary>Removes one custom field; false when the entry or field is not there.</summary>
    public bool RemoveField(EntryName name, string field)
    {
        if (Entry(name) is not { } entry || PwDefs.IsStandardField(field) || !entry.Strings.Exists(field)) return false;
        Backup(entry);
        entry.Strings.Remove(field);
        entry.Touch(true);
        Changed();
        return true;
    }

    /// <summary>The entry's fields whose values name <paramref name="field"/> through a {S:…} placeholder, or null when there is no such entry.</summary>
    public IReadOnlyList<string>? FieldsNaming(EntryName name, string field)
    {
        if (Entry(name) is not { } entry) return null;
        var placeholder = "{S:" + field + "}";
        return
        [
            .. entry.Strings.Where(pair => pair.Key != field
                && pair.Value.ReadString().Contains(placeholder, StringComparison.OrdinalIgnoreCase)).Select(pair => pair.Key),
        ];
    }

    /// <summary>The entry's tags, or null when there is no such entry.</summary>
    public string[]? Tags(EntryName name) => Entry(name)?.Tags.ToArray();

    /// <summary>Adds a tag (nothing when it is there already); false when there is no such entry.</summary>
    public bool AddTag(EntryName name, string tag)
    {
        if (Entry(name) is not { } entry) return false;
        if (entry.Tags.Contains(tag, StringComparer.Ordinal)) return true;
        Backup(entry);
        entry.Tags.Add(tag);
        if (tag == NeedsUpdateTag)
            entry.CustomData.Set(NeedsUpdateSinceKey, DateTime.UtcNow.ToString("O", System.Globalization.CultureInfo.InvariantCulture));
        NoteProjectTags(entry);
        entry.Touch(true);
        Changed();
        return true;
    }

    /// <summary>Removes the tags the entry has of <paramref name="tags"/>; false when there is no such entry.</summary>
    public bool RemoveTags(EntryName name, IReadOnlyList<string> tags)
    {
        if (Entry(name) is not { } entry) return false;
        if (!entry.Tags.Any(tag => tags.Contains(tag, StringComparer.Ordinal))) return true;
        Backup(entry);
        entry.Tags.RemoveAll(tag => tags.Contains(tag, StringComparer.Ordinal));
        if (!entry.Tags.Contains(NeedsUpdateTag)) entry.CustomData.Remove(NeedsUpdateSinceKey);
        NoteProjectTags(entry);
        entry.Touch(true);
        Changed();
        return true;
    }

    /// <summary>The entry's attachments, or null when there is no such entry.</summary>
    public IReadOnlyList<EntryAttachment>? Attachments(EntryName name) =>
        Entry(name) is { } entry ? [.. entry.Binaries.Select(pair => new EntryAttachment(pair.Key, pair.Value.Length))] : null;

    /// <summary>An attachment's content, or null when the entry or attachment is gone.</summary>
    public byte[]? AttachmentData(EntryName name, string attachment) => Entry(name)?.Binaries.Get(attachment)?.ReadData();

    /// <summary>Attaches <paramref name="content"/> as a new attachment; false when the entry is gone or the name is taken.</summary>
    public bool AddAttachment(EntryName name, string attachment, Stream content, out bool kept)
    {
        kept = true;
        if (Entry(name) is not { } entry || entry.Binaries.Exists(attachment)) return false;
        return Attach(entry, attachment, content, out kept);
    }

    /// <summary>Replaces an attachment's content; false when the entry or attachment is gone.</summary>
    public bool ReplaceAttachment(EntryName name, string attachment, Stream content, out bool kept)
    {
        kept = true;
        if (Entry(name) is not { } entry || !entry.Binaries.Exists(attachment)) return false;
        return Attach(entry, attachment, content, out kept);
    }

    /// <summary>Removes an attachment; false when the entry or attachment is gone.</summary>
    public bool RemoveAttachment(EntryName name, string attachment, out bool kept)
    {
        kept = true;
        if (Entry(name) is not { } entry || !entry.Binaries.Exists(attachment)) return false;
        kept = KeepInHistory(entry);
        entry.Binaries.Remove(attachment);
        entry.Touch(true);
        Changed();
        return true;
    }

    /// <summary>Writes an attachment's content to a new file at <paramref name="destination"/>, owner-only off Windows.</summary>
    public AttachmentSaveOutcome SaveAttachment(EntryName name, string attachment, string destination, out string? problem)
    {
        problem = null;
        if (Entry(name)?.Binaries.Get(attachment) is not { } data) return AttachmentSaveOutcome.NotFound;
        try
        {
            using var file = HomeFiles.CreateNew(destination);
            file.Write(data.ReadData());
            file.Flush(true);
            return AttachmentSaveOutcome.Saved;
        }
        catch (IOException) when (File.Exists(destination))
        {
            return AttachmentSaveOutcome.PathAlreadyExists;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            problem = exception.Message;
            return AttachmentSaveOutcome.Failed;
        }
    }

    private bool Attach(PwEntry entry, string attachment, Stream content, out bool kept)
    {
        using var buffer = new MemoryStream();
        content.CopyTo(buffer);
        if (buffer.Length > EntryAttachment.MaximumSize)
            throw new VaultException($"An attachment holds at most {EntryAttachment.MaximumSize / (1024 * 1024)} MiB.");
        kept = KeepInHistory(entry);
        entry.Binaries.Set(attachment, new ProtectedBinary(false, buffer.ToArray()));
        entry.Touch(true);
        Changed();
        return true;
    }

    /// <summary>Backs the entry up, and says whether the history still holds that backup after its limits.</summary>
    private bool KeepInHistory(PwEntry entry)
    {
        var before = entry.LastModificationTime;
        var earlier = _backedUp.Contains(entry.Uuid);
        Backup(entry);
        return earlier || (entry.History.UCount > 0 && entry.History.GetAt(entry.History.UCount - 1).LastModificationTime == before);
    }

    private static void Write(PwEntry entry, FieldWrite write)
    {
        if (write.Value is null)
        {
            entry.Strings.Remove(write.Name);
            return;
        }
        var protect = write.Protect ?? entry.Strings.Get(write.Name)?.IsProtected ?? true;
        entry.Strings.Set(write.Name, new ProtectedString(protect, write.Value));
    }

    private static IReadOnlyList<EntryField> CustomFields(PwEntry entry) =>
    [
        .. entry.Strings.Where(pair => !PwDefs.IsStandardField(pair.Key)).Select(pair =>
            new EntryField(pair.Key, pair.Value.IsProtected)
            {
                Value = pair.Value.ReadString(),
                IsReadOnly = !FieldNameRules.IsWritable(pair.Key, out _),
            }),
    ];
}

public sealed partial class Vault
{
    private const string ProjectTagsKey = "qualelia.project-tags";
    private const string ProjectTagPrefix = "env:";

    /// <summary>Notes the project tags qualelia itself left on the entry, so a tag another program drops is seen as lost.</summary>
    private static void NoteProjectTags(PwEntry entry)
    {
        var tags = entry.Tags.Where(tag => tag.StartsWith(ProjectTagPrefix, StringComparison.Ordinal)).ToList();
        if (tags.Count == 0) entry.CustomData.Remove(ProjectTagsKey);
        else entry.CustomData.Set(ProjectTagsKey, string.Join('\n', tags));
    }
}
