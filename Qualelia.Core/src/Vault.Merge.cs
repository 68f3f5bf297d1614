/*
 * Merges another copy of this vault into the open one: a sync tool's conflicted copy, or the
 * vault's own file after another program saved it. Groups and entries are matched by uuid. An
 * entry changed on one side only takes the newer state; one changed on both keeps the newer
 * state current and the other in its history (a conflict); histories are joined. Deletions are
 * kept as a list of uuids and times, so a deleted entry stays deleted unless the other side
 * changed it afterwards (then it is kept). A trial (save false) reports without changing anything.
 */
using System.Security.Cryptography;
using KeePassLib;
using KeePassLib.Keys;
using KeePassLib.Serialization;
using Qualelia.Core.HardwareKeys;
using Qualelia.Core.Internal;

namespace Qualelia.Core;

public sealed partial class Vault
{
    /// <summary>
    /// Merges the copy at <paramref name="copyPath"/> into this vault and, when
    /// <paramref name="save"/>, writes the result over this vault's file (a copy of the file as it
    /// was is kept among the backups). Passing the vault's own path merges another program's save.
    /// </summary>
    public VaultMergeSave? MergeConflictedCopy(string copyPath, bool save)
    {
        ArgumentException.ThrowIfNullOrEmpty(copyPath);
        _ = Live;
        byte[] bytes;
        try
        {
            bytes = File.ReadAllBytes(copyPath);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return new VaultMergeSave(VaultMergeSaveOutcome.Unreadable, exception.Message);
        }
        if (!KeePassInterop.IsKdbx(bytes)) return new VaultMergeSave(VaultMergeSaveOutcome.Unreadable, "not a KeePass database");
        if (BitConverter.ToUInt16(bytes, 10) < 4) return new VaultMergeSave(VaultMergeSaveOutcome.BelowKdbx4, "older than KDBX 4");
        PwDatabase other;
        try
        {
            other = Load(bytes, copyPath, _db.MasterKey);
        }
        catch (InvalidMasterPasswordException exception)
        {
            return new VaultMergeSave(VaultMergeSaveOutcome.KeyRefused, exception.Message);
        }
        catch (HardwareKeyException exception)
        {
            return new VaultMergeSave(VaultMergeSaveOutcome.HardwareKeyUnanswered, exception.Message);
        }
        catch (VaultException exception)
        {
            return new VaultMergeSave(VaultMergeSaveOutcome.Unreadable, exception.Message);
        }
        if (!other.RootGroup.Uuid.Equals(_db.RootGroup.Uuid))
            return new VaultMergeSave(VaultMergeSaveOutcome.AnotherVault, "the copy is another vault");
        if (HasDuplicates(_db) || HasDuplicates(other))
            return new VaultMergeSave(VaultMergeSaveOutcome.DuplicateUuids, "two entries share a uuid");

        var ownFile = string.Equals(System.IO.Path.GetFullPath(copyPath), Path, StringComparison.Ordinal);
        var before = Checkpoint();
        var report = Merge(other);
        if (!save)
        {
            Restore(before);
            return new VaultMergeSave(VaultMergeSaveOutcome.Unchanged, string.Empty) { Report = report };
        }
        if (!report.TookFromOpenCopy && !_pending && !(ownFile && !SameDigest(SHA256.HashData(bytes), _fileDigest)))
            return new VaultMergeSave(VaultMergeSaveOutcome.Unchanged, string.Empty) { Report = report };
        if (report.TookFromOpenCopy) _pending = true;
        var digestNow = VaultFiles.Digest(Path);
        if (ownFile && !SameDigest(digestNow, SHA256.HashData(bytes)))
        {
            Restore(before);
            return new VaultMergeSave(VaultMergeSaveOutcome.ChangedAgain, "the file changed during the merge");
        }
        if (!ownFile && !SameDigest(digestNow, _fileDigest))
        {
            Restore(before);
            return new VaultMergeSave(VaultMergeSaveOutcome.ChangedAgain, "the vault's file changed during the merge");
        }
        try
        {
            var kept = digestNow is null ? null : KeepCopy(Path);
            Write();
            return new VaultMergeSave(VaultMergeSaveOutcome.Saved, string.Empty) { Report = report, Kept = kept, Recorded = true };
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return new VaultMergeSave(VaultMergeSaveOutcome.SaveFailed, exception.Message) { Report = report };
        }
    }

    private static bool HasDuplicates(PwDatabase db)
    {
        var entries = db.RootGroup.GetEntries(true).Select(entry => entry.Uuid).ToList();
        return entries.Distinct().Count() != entries.Count;
    }

    /// <summary>Merges <paramref name="other"/> into the open database; says what it reconciled.</summary>
    private VaultMergeReport Merge(PwDatabase other)
    {
        var took = false;
        var taken = new List<EntryName>();
        var conflicts = new List<MergeConflict>();
        var kept = new List<MergeKept>();
        var renamed = new List<MergeRenamedGroup>();
        var mine = Deletions(_db);
        var theirs = Deletions(other);
        var root = _db.RootGroup;

        // Groups first, parents before children, so entries find their groups. A group both
        // copies made under one parent with one name (each with its own uuid) is one group here,
        // since qualelia names groups by path.
        var groups = new Dictionary<PwUuid, PwGroup> { [other.RootGroup.Uuid] = root };
        PwGroup? Mapped(PwUuid uuid) => groups.GetValueOrDefault(uuid) ?? root.FindGroup(uuid, true);
        foreach (var group in other.RootGroup.GetGroups(true))
        {
            var held = root.FindGroup(group.Uuid, true);
            if (held is null)
            {
                var parent = Mapped(group.ParentGroup!.Uuid) ?? root;
                var namesake = parent.Groups.FirstOrDefault(child => child.Name == group.Name);
                if (namesake is null)
                {
                    namesake = KeePassInterop.Shell(group);
                    parent.AddGroup(namesake, true);
                    took = true;
                }
                groups[group.Uuid] = namesake;
                continue;
            }
            if (held.Name != group.Name && WholeSeconds(group.LastModificationTime) > WholeSeconds(held.LastModificationTime))
            {
                renamed.Add(new MergeRenamedGroup(GroupPathOf(held), held.Name));
                held.Name = group.Name;
                held.LastModificationTime = group.LastModificationTime;
                took = true;
            }
            if (!held.ParentGroup!.Uuid.Equals(group.ParentGroup!.Uuid) && WholeSeconds(group.LocationChanged) > WholeSeconds(held.LocationChanged)
                && root.FindGroup(group.ParentGroup.Uuid, true) is { } newParent && !newParent.IsContainedIn(held) && newParent != held)
            {
                held.ParentGroup.Groups.Remove(held);
                newParent.AddGroup(held, true);
                held.LocationChanged = group.LocationChanged;
                took = true;
            }
        }
        if (_db.RecycleBinUuid.Equals(PwUuid.Zero) && !other.RecycleBinUuid.Equals(PwUuid.Zero))
            _db.RecycleBinUuid = other.RecycleBinUuid;

        foreach (var entry in other.RootGroup.GetEntries(true))
        {
            var key = entry.Uuid.ToHexString();
            var held = root.FindEntry(entry.Uuid, true);
            if (held is null)
            {
                if (mine.TryGetValue(key, out var deletedAt))
                {
                    if (WholeSeconds(entry.LastModificationTime) <= WholeSeconds(deletedAt)) continue;
                    mine.Remove(key);
                    kept.Add(new MergeKept(ShownName(other, entry), false, false));
                }
                var home = Mapped(entry.ParentGroup!.Uuid) ?? root;
                home.AddEntry(entry.CloneDeep(), true);
                taken.Add(ShownName(other, entry));
                took = true;
                continue;
            }
            if (EntryMerge(held, entry, out var conflict) is var change && change != 0)
            {
                if (change > 0)
                {
                    took = true;
                    taken.Add(NameOf(held));
                }
                if (conflict) conflicts.Add(new MergeConflict(NameOf(held), change < 0));
            }
            if (!held.ParentGroup!.Uuid.Equals(entry.ParentGroup!.Uuid) && WholeSeconds(entry.LocationChanged) > WholeSeconds(held.LocationChanged)
                && Mapped(entry.ParentGroup.Uuid) is { } target && !ReferenceEquals(target, held.ParentGroup))
            {
                Move(held, target);
                held.LocationChanged = entry.LocationChanged;
                took = true;
            }
        }

        // Entries the other side deleted: gone here too, unless changed here after the deletion.
        foreach (var (key, deletedAt) in theirs)
        {
            if (root.FindEntry(new PwUuid(Convert.FromHexString(key)), true) is not { } held) continue;
            if (WholeSeconds(held.LastModificationTime) > WholeSeconds(deletedAt))
            {
                kept.Add(new MergeKept(NameOf(held), true, IsTrash(held.ParentGroup!)));
                continue;
            }
            held.ParentGroup!.Entries.Remove(held);
            took = true;
        }
        foreach (var (key, at) in theirs)
            if (!mine.ContainsKey(key) && !kept.Any(k => k.Item.Uuid == key)) mine[key] = at;
        WriteDeletions(mine);
        return new VaultMergeReport(took, [], conflicts, kept, renamed) { Taken = taken };
    }

    /// <summary>
    /// Joins <paramref name="theirs"/> into <paramref name="held"/>: 1 when their state became
    /// current, -1 when the held state stays current over a different one of theirs, 0 when they
    /// agree. A conflict is two states neither of which descends from the other.
    /// </summary>
    private int EntryMerge(PwEntry held, PwEntry theirs, out bool conflict)
    {
        conflict = false;
        if (WholeSeconds(held.LastModificationTime) == WholeSeconds(theirs.LastModificationTime))
        {
            // Two different states within one second cannot be ordered; the open copy's stays current.
            conflict = !SameContent(held, theirs);
            JoinHistory(held, theirs, conflict ? theirs : null);
            return conflict ? -1 : 0;
        }
        var theirsNewer = WholeSeconds(theirs.LastModificationTime) > WholeSeconds(held.LastModificationTime);
        var (newer, older) = theirsNewer ? (theirs, held) : (held, theirs);
        conflict = !newer.History.Any(state => WholeSeconds(state.LastModificationTime) == WholeSeconds(older.LastModificationTime));
        if (!theirsNewer)
        {
            JoinHistory(held, theirs, conflict ? theirs : null);
            return -1;
        }
        var former = held.CloneDeep();
        var history = held.History.CloneShallowToList();
        held.Strings = theirs.Strings.CloneDeep();
        held.Binaries = theirs.Binaries.CloneDeep();
        held.CustomData = theirs.CustomData.CloneDeep();
        held.Tags = [.. theirs.Tags];
        held.IconId = theirs.IconId;
        held.Expires = theirs.Expires;
        held.ExpiryTime = theirs.ExpiryTime;
        held.LastModificationTime = theirs.LastModificationTime;
        held.History.Clear();
        foreach (var state in history) held.History.Add(state);
        JoinHistory(held, theirs, conflict ? former : null);
        return 1;
    }

    /// <summary>Adds the states of <paramref name="other"/>'s history (and <paramref name="extra"/>) the entry's history lacks, in time order.</summary>
    private void JoinHistory(PwEntry entry, PwEntry other, PwEntry? extra = null)
    {
        var states = entry.History.CloneShallowToList();
        foreach (var state in other.History.Concat(extra is null ? [] : [extra]))
            if (WholeSeconds(state.LastModificationTime) != WholeSeconds(entry.LastModificationTime)
                && !states.Any(held => WholeSeconds(held.LastModificationTime) == WholeSeconds(state.LastModificationTime)))
            {
                var copy = state.CloneDeep();
                copy.History.Clear();
                states.Add(copy);
            }
        if (states.Count == entry.History.UCount) return;
        entry.History.Clear();
        foreach (var state in states.OrderBy(state => state.LastModificationTime)) entry.History.Add(state);
        if (_db.HistoryMaxItems >= 0)
            while (entry.History.UCount > (uint)_db.HistoryMaxItems) entry.History.RemoveAt(0);
    }

    /// <summary>Whether two states hold the same; a field one leaves out and the other holds empty (KeePassXC writes every standard field) is the same.</summary>
    private static bool SameContent(PwEntry a, PwEntry b) =>
        a.Strings.Concat(b.Strings).All(pair => a.Strings.ReadSafe(pair.Key) == b.Strings.ReadSafe(pair.Key))
        && a.Binaries.Count() == b.Binaries.Count()
        && a.Binaries.All(pair => b.Binaries.Get(pair.Key) is { } other && other.ReadData().AsSpan().SequenceEqual(pair.Value.ReadData()))
        && a.Tags.SequenceEqual(b.Tags) && a.Expires == b.Expires && (!a.Expires || WholeSeconds(a.ExpiryTime) == WholeSeconds(b.ExpiryTime));

    /// <summary>A time in whole seconds, as KDBX 4 stores it, so a state read back from a file matches the one written.</summary>
    private static long WholeSeconds(DateTime time) => time.Ticks / TimeSpan.TicksPerSecond;

    private static EntryName ShownName(PwDatabase db, PwEntry entry)
    {
        var parts = new List<string>();
        for (var at = entry.ParentGroup; at is not null && !ReferenceEquals(at, db.RootGroup); at = at.ParentGroup)
            parts.Insert(0, at.Name);
        return new EntryName(string.Join('/', parts), Title(entry)) { Uuid = entry.Uuid.ToHexString() };
    }
}
