/*
 * An export read into memory, laid out over a vault and written into it. Plan says, for a
 * destination group, where each item would land (its folders under that group), which names the
 * vault or an earlier item of the file already holds, and what of the file cannot be kept; a
 * colliding item is kept beside the other under a numbered title unless its decision is Skip.
 * Commit lays the plan out again, refuses if that no longer gives the same plan, writes every
 * landing item and saves once, returning the vault to where it was if anything fails. Dispose
 * zeroes the attachments' bytes.
 */
using Qualelia.Core.Totp;

namespace Qualelia.Core.Import;

/// <summary>
/// What an export file held, ready to be imported.
/// </summary>
public sealed class ExportSource : IDisposable
{
    /// <summary>The reason an attachment over the vault's limit is left out.</summary>
    public static string AttachmentTooLarge => $"it is larger than {EntryAttachment.MaximumSize / (1024 * 1024)} MiB, the most qualelia keeps as an attachment";

    public ExportSource(string fileName, string format, ExportContents contents)
    {
        ArgumentNullException.ThrowIfNull(contents);
        FileName = fileName;
        Format = format;
        Items = contents.Items;
        Unread = contents.Unread;
    }

    public string FileName { get; }

    /// <summary>The format the file was read as, such as "LastPass CSV".</summary>
    public string Format { get; }

    public IReadOnlyList<ExportItem> Items { get; }

    /// <summary>What of the file as a whole was not read.</summary>
    public IReadOnlyList<ExportOmission> Unread { get; }

    /// <summary>The group an import lands in when none is chosen.</summary>
    public string DefaultInto => "Imported from " + Format;

    /// <summary>
    /// Where each item would land under <paramref name="into"/> (<c>null</c> for
    /// <see cref="DefaultInto"/>, empty for the top level), with the decisions taken for colliding
    /// items by their index; a colliding item with none is kept beside the other.
    /// </summary>
    public ExportPlan Plan(Vault vault, string? into, IReadOnlyDictionary<int, CollisionDecision>? decisions = null)
    {
        ArgumentNullException.ThrowIfNull(vault);
        into ??= DefaultInto;
        string why = string.Empty;
        string? refusal = Items.Count == 0 ? "the file holds no items"
            : !Vault.IsCreatable(new EntryName(into, "item"), out why) ? why
            : null;
        List<ExportRow> rows = [];
        List<ExportLoss> losses = [];
        HashSet<EntryName> landing = [];
        for (int index = 0; index < Items.Count; index++)
        {
            ExportItem item = Items[index];
            IEnumerable<string> folder = item.Folder.Where(part => part.Trim().Length > 0).Select(part => part.Replace('/', '-'));
            EntryName name = new(string.Join('/', into.Length == 0 ? folder : folder.Prepend(into)), item.Title.Replace('/', '-'));
            if (refusal is not null || !Vault.IsCreatable(name, out why))
            {
                rows.Add(new(index, item.Title, null, ExportCollision.None, CollisionDecision.Skip, refusal ?? why));
                continue;
            }
            ExportCollision collision = vault.Find(name) is not null ? ExportCollision.VaultItem
                : landing.Contains(name) ? ExportCollision.ExportItem
                : ExportCollision.None;
            CollisionDecision decision = collision == ExportCollision.None ? CollisionDecision.KeepBoth
                : decisions?.GetValueOrDefault(index, CollisionDecision.KeepBoth) ?? CollisionDecision.KeepBoth;
            if (decision == CollisionDecision.Skip)
            {
                rows.Add(new(index, item.Title, null, collision, decision,
                    collision == ExportCollision.VaultItem ? "the vault already holds an item of that name" : "an item before it in the file has that name"));
                continue;
            }
            EntryName lands = name;
            for (int number = 2; collision != ExportCollision.None && (vault.Find(lands) is not null || landing.Contains(lands)); number++)
                lands = new EntryName(name.GroupPath, $"{name.Title} ({number})");
            landing.Add(lands);
            rows.Add(new(index, item.Title, lands, collision, decision,
                collision == ExportCollision.None ? string.Empty : "kept beside the other as " + lands.Title));
            Kept(item, (part, reason) => losses.Add(new(index, item.Title, part, reason)));
        }
        losses.AddRange(Unread.Select(omission => new ExportLoss(-1, string.Empty, omission.Part, omission.Reason)));
        List<string> projects = [.. Items.SelectMany(item => item.Tags)
            .Where(tag => tag.StartsWith("env:", StringComparison.Ordinal)).Select(tag => tag[4..]).Distinct(StringComparer.Ordinal)];
        return new ExportPlan(into, rows, losses, projects, refusal);
    }

    /// <summary>
    /// Writes <paramref name="plan"/> into <paramref name="vault"/> and saves through
    /// <paramref name="save"/>; the vault is left as it was when anything fails.
    /// </summary>
    /// <exception cref="VaultException">The plan no longer holds, or it is refused.</exception>
    public ImportResult Commit(Vault vault, ExportPlan plan, Action save)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(save);
        if (!Plan(vault, plan.Into, plan.Decisions).SameAs(plan))
            throw new VaultException("Nothing was imported: the vault changed since the preview, which now reads differently.");
        if (plan.Refusal is { } refusal)
            throw new VaultException("Nothing was imported: " + refusal + ".");
        HashSet<string> groups = new(vault.ReadGroupPaths(true), StringComparer.Ordinal);
        int before = groups.Count;
        List<EntryName> landed = [];
        VaultCheckpoint checkpoint = vault.Checkpoint();
        try
        {
            foreach (ExportRow row in plan.Rows)
            {
                if (row.Lands is not { } lands)
                    continue;
                vault.Import(Imported(Items[row.Index], lands));
                landed.Add(lands);
                for (string group = lands.GroupPath; group.Length > 0; group = group.Contains('/') ? group[..group.LastIndexOf('/')] : string.Empty)
                    groups.Add(group);
            }
            save();
        }
        catch
        {
            vault.Restore(checkpoint);
            throw;
        }
        return new ImportResult(landed.Count, groups.Count - before,
            plan.Rows.Count(row => row.Lands is not null && row.Collision != ExportCollision.None), VaultEdit.Of(landed));
    }

    /// <summary>Zeroes the bytes of every attachment.</summary>
    public void Dispose()
    {
        foreach (ExportItem item in Items)
            foreach (ExportAttachment attachment in item.Attachments)
                attachment.Zero();
    }

    /// <summary>The item as the vault keeps it, at <paramref name="name"/>.</summary>
    private static ImportedEntry Imported(ExportItem item, EntryName name)
    {
        List<FieldWrite> fields = [];
        Kept(item, null, fields);
        return new ImportedEntry(name, item.Username, item.Password, item.Urls.FirstOrDefault() ?? string.Empty, item.Notes,
            fields, item.Tags, item.Attachments, item.History, item.Created, item.Modified);
    }

    /// <summary>
    /// The custom fields an item is kept with (its own, its further urls, its TOTP), telling
    /// <paramref name="lost"/> of each part that cannot be kept.
    /// </summary>
    private static void Kept(ExportItem item, Action<string, string>? lost, List<FieldWrite>? fields = null)
    {
        HashSet<string> names = new(StringComparer.Ordinal);
        void Field(string name, string value, bool protect)
        {
            if (!FieldNameRules.IsWritable(name, out string why))
                lost?.Invoke(CsvExport.Named("field", name), why);
            else if (!names.Add(name))
                lost?.Invoke(CsvExport.Named("field", name), "the item has another field of that name");
            else
                fields?.Add(new FieldWrite(name, value, protect));
        }
        foreach (ExportField field in item.Fields)
            Field(field.Name, field.Value, field.Protect);
        for (int url = 1; url < item.Urls.Count; url++)
            Field($"URL {url + 1}", item.Urls[url], false);
        if (item.Totp.Length > 0)
            Field(TotpSpec.OtpField, item.Totp, true);
        foreach (ExportPasskey passkey in item.Passkeys)
            lost?.Invoke(passkey.ToString(), "qualelia does not keep passkeys from an import");
        foreach (ExportAttachment attachment in item.Attachments.Where(attachment => attachment.Size > EntryAttachment.MaximumSize))
            lost?.Invoke(CsvExport.Named("attachment", attachment.Name), AttachmentTooLarge);
    }
}
