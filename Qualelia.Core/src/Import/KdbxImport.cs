/*
 * Imports a KeePass database into the open vault. Open reads the source's outer header first
 * (KeePassInterop.Probe), refusing a file that is not a KeePass database with the reason, then
 * opens it with its own key and keeps its group tree as ImportNodes. Plan offers one row for the
 * entries at the source's top level and one per top-level group (with everything below it), each
 * landing under the chosen group; the recycle bin is left out and reported as skipped, as is any
 * row turned off. Problems names a destination a row cannot land in (which blocks the import) and
 * one that already holds entries. Commit copies each entry whole, with its history and
 * attachments, under a numbered title where its name is taken, and saves once.
 */
using System.Security.Cryptography;
using System.Text;
using KeePassLib;
using Qualelia.Core.HardwareKeys;
using Qualelia.Core.Internal;

namespace Qualelia.Core.Import;

/// <summary>A KeePass database opened to be imported.</summary>
public sealed class KdbxImport
{
    private readonly Dictionary<string, PwGroup> _groups = [];
    private readonly PwDatabase _db;

    private KdbxImport(KdbxProbe probe, PwDatabase db)
    {
        Probe = probe;
        _db = db;
        Root = Node(db.RootGroup);
    }

    /// <summary>The source's outer header and the key file found beside it.</summary>
    public KdbxProbe Probe { get; }

    internal ImportNode Root { get; }

    /// <summary>The group an import lands in when none is chosen: the source's file name without its extension.</summary>
    public string DefaultInto => Path.GetFileNameWithoutExtension(Probe.FileName);

    /// <summary>The header of the file at <paramref name="path"/>, read without its key; null, with why, when it is no KeePass database.</summary>
    public static KdbxProbe? Inspect(string path, out string? why) => KeePassInterop.Probe(Path.GetFullPath(path), out why);

    /// <summary>Opens the KeePass database at <paramref name="path"/> with its key.</summary>
    /// <exception cref="InvalidMasterPasswordException">The key does not open it.</exception>
    /// <exception cref="VaultException">It is not a KeePass database, or it is damaged.</exception>
    public static KdbxImport Open(string path, ReadOnlySpan<char> password, string? keyfilePath = null, HardwareKey? hardwareKey = null)
    {
        KdbxProbe probe = Inspect(path, out string? why)
            ?? throw new VaultException($"{Path.GetFileName(path)} cannot be imported: {why}.");
        byte[] utf8 = new byte[Encoding.UTF8.GetByteCount(password)];
        Encoding.UTF8.GetBytes(password, utf8);
        try
        {
            return new KdbxImport(probe, Vault.LoadSource(probe.Path, KeePassInterop.Key(utf8, keyfilePath, null, hardwareKey)));
        }
        finally
        {
            CryptographicOperations.ZeroMemory(utf8);
        }
    }

    /// <summary>The rows an import offers, all included, landing under <paramref name="into"/> (<c>null</c> for <see cref="DefaultInto"/>).</summary>
    public ImportPlan Plan(string? into)
    {
        into ??= DefaultInto;
        List<ImportRow> rows = [];
        foreach (var (node, scope) in Sources())
        {
            bool entriesOnly = scope == ImportScope.EntriesOnly;
            rows.Add(new ImportRow(rows.Count, node.Name, entriesOnly ? node.Titles.Count : Count(node),
                entriesOnly ? into : Join(into, node.Name), true, entriesOnly));
        }
        return new ImportPlan(rows, into);
    }

    /// <summary>What the import leaves out: the recycle bin, and every row turned off.</summary>
    public IReadOnlyList<ImportSkip> Skipped(ImportPlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);
        return [.. Root.Children.Where(node => node.IsRecycleBin).Select(node => new ImportSkip(node.Name, Count(node))),
            .. plan.Rows.Where(row => !row.Include).Select(row => new ImportSkip(row.SourceGroup, row.EntryCount))];
    }

    /// <summary>What stands in the way of each included row: a destination no item may be created in blocks it.</summary>
    public IReadOnlyList<ImportProblem> Problems(Vault vault, ImportPlan plan)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(plan);
        HashSet<string> groups = new(vault.ReadGroupPaths(), StringComparer.Ordinal);
        List<ImportProblem> problems = [];
        foreach (ImportRow row in plan.Rows.Where(row => row.Include))
        {
            if (!Vault.IsCreatable(new EntryName(row.Destination, "item"), out string why))
                problems.Add(new ImportProblem(row.Index, why, true));
            else if (groups.Contains(row.Destination) || (row.Destination.Length == 0 && vault.ReadEntries().Any()))
                problems.Add(new ImportProblem(row.Index, "the vault already has this group; its entries land beside the ones there", false));
        }
        return problems;
    }

    /// <summary>Copies every included row's entries into <paramref name="vault"/> and saves through <paramref name="save"/>; the vault is left as it was when anything fails.</summary>
    /// <exception cref="VaultException">A row is blocked.</exception>
    public ImportResult Commit(Vault vault, ImportPlan plan, Action save)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(save);
        if (Problems(vault, plan).FirstOrDefault(problem => problem.Blocks) is { } blocked)
            throw new VaultException("Nothing was imported: " + blocked.Message + ".");
        var sources = Sources();
        List<ImportPiece> pieces = [.. plan.Rows.Where(row => row.Include)
            .Select(row => new ImportPiece(sources[row.Index].Node.Id, sources[row.Index].Scope, row.Destination))];
        HashSet<string> groups = new(vault.ReadGroupPaths(true), StringComparer.Ordinal);
        int before = groups.Count, duplicates = 0;
        List<EntryName> landed = [];
        VaultCheckpoint checkpoint = vault.Checkpoint();
        try
        {
            foreach (ImportPiece piece in pieces)
                Copy(_groups[piece.SourceId], piece.Destination, piece.Scope == ImportScope.WholeGroup);
            save();
        }
        catch
        {
            vault.Restore(checkpoint);
            throw;
        }
        return new ImportResult(landed.Count, groups.Count - before, duplicates, VaultEdit.Of(landed));

        void Copy(PwGroup group, string destination, bool whole)
        {
            foreach (PwEntry entry in group.Entries)
            {
                EntryName name = new(destination, entry.Strings.ReadSafe(PwDefs.TitleField));
                EntryName lands = name;
                for (int number = 2; vault.Find(lands) is not null; number++)
                    lands = new EntryName(name.GroupPath, $"{name.Title} ({number})");
                if (!lands.Equals(name))
                    duplicates++;
                vault.Import(entry, lands);
                landed.Add(lands);
                for (string path = destination; path.Length > 0; path = path.Contains('/') ? path[..path.LastIndexOf('/')] : string.Empty)
                    groups.Add(path);
            }
            if (whole)
                foreach (PwGroup child in group.Groups.Where(child => !IsRecycleBin(child)))
                    Copy(child, Join(destination, child.Name), true);
        }
    }

    /// <summary>The source's top-level entries, then each top-level group but the recycle bin, in the order of the rows.</summary>
    private List<(ImportNode Node, ImportScope Scope)> Sources() =>
        [.. Root.Titles.Count > 0 ? [(Root, ImportScope.EntriesOnly)] : Array.Empty<(ImportNode, ImportScope)>(),
            .. Root.Children.Where(node => !node.IsRecycleBin).Select(node => (node, ImportScope.WholeGroup))];

    private ImportNode Node(PwGroup group)
    {
        string id = group.Uuid.ToHexString();
        _groups[id] = group;
        return new ImportNode(id, group.Name, [.. group.Entries.Select(entry => entry.Strings.ReadSafe(PwDefs.TitleField))],
            [.. group.Groups.Select(Node)], IsRecycleBin(group));
    }

    private bool IsRecycleBin(PwGroup group) =>
        _db.RecycleBinUuid is { } bin && !bin.Equals(PwUuid.Zero) && group.Uuid.Equals(bin);

    /// <summary>How many entries a group holds, with those of its groups, its recycle bin left out.</summary>
    private static int Count(ImportNode node) => node.Titles.Count + node.Children.Where(child => !child.IsRecycleBin).Sum(Count);

    private static string Join(string group, string name) => group.Length == 0 ? name.Replace('/', '-') : group + "/" + name.Replace('/', '-');
}
