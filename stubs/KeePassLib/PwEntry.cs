// Stand-in for KeePassLib (not served on NuGet), written for this project: an entry with fields, attachments, history.
using KeePassLib.Collections;
using KeePassLib.Interfaces;

namespace KeePassLib
{
    public sealed class PwEntry : ITimeLogger
    {
        public PwEntry(bool createNewUuid, bool setTimes)
        {
            Uuid = createNewUuid ? new PwUuid(true) : PwUuid.Zero;
            if (setTimes) CreationTime = LastModificationTime = LastAccessTime = LocationChanged = DateTime.UtcNow;
        }

        public PwUuid Uuid { get; set; }
        public PwGroup? ParentGroup { get; set; }
        public ProtectedStringDictionary Strings { get; set; } = new();
        public ProtectedBinaryDictionary Binaries { get; set; } = new();
        public PwObjectList<PwEntry> History { get; set; } = new();
        public List<string> Tags { get; set; } = [];
        public StringDictionaryEx CustomData { get; set; } = new();
        public PwIcon IconId { get; set; } = PwIcon.Key;

        public DateTime CreationTime { get; set; }
        public DateTime LastModificationTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public DateTime ExpiryTime { get; set; }
        public bool Expires { get; set; }
        public ulong UsageCount { get; set; }
        public DateTime LocationChanged { get; set; }

        /// <summary>Marks the entry as used (and changed, when <paramref name="modified"/>).</summary>
        public void Touch(bool modified)
        {
            LastAccessTime = DateTime.UtcNow;
            UsageCount++;
            if (modified) LastModificationTime = LastAccessTime;
        }

        /// <summary>A full copy with the same UUID and parent (which does not list the copy).</summary>
        public PwEntry CloneDeep() => Clone(true);

        private PwEntry Clone(bool withHistory)
        {
            var copy = new PwEntry(false, false)
            {
                Uuid = Uuid, ParentGroup = ParentGroup, IconId = IconId,
                Strings = Strings.CloneDeep(), Binaries = Binaries.CloneDeep(), CustomData = CustomData.CloneDeep(), Tags = [.. Tags],
                CreationTime = CreationTime, LastModificationTime = LastModificationTime, LastAccessTime = LastAccessTime,
                ExpiryTime = ExpiryTime, Expires = Expires, UsageCount = UsageCount, LocationChanged = LocationChanged,
            };
            if (withHistory)
                foreach (var h in History) copy.History.Add(h.Clone(false));
            return copy;
        }

        /// <summary>Appends a copy of the entry (without history) to its history, trimmed to the database's limits.</summary>
        public void CreateBackup(PwDatabase? db)
        {
            History.Add(Clone(false));
            if (db is null) return;
            if (db.HistoryMaxItems >= 0)
                while (History.UCount > (uint)db.HistoryMaxItems) History.RemoveAt(0);
            if (db.HistoryMaxSize >= 0)
                while (History.UCount > 0 && History.Sum(h => h.ApproximateSize()) > db.HistoryMaxSize) History.RemoveAt(0);
        }

        /// <summary>Backs up the current state, then takes the fields, attachments, tags and look of history item <paramref name="index"/>.</summary>
        public void RestoreFromBackup(uint index, PwDatabase? db)
        {
            var backup = History.GetAt(index);
            CreateBackup(db);
            Strings = backup.Strings.CloneDeep();
            Binaries = backup.Binaries.CloneDeep();
            CustomData = backup.CustomData.CloneDeep();
            Tags = [.. backup.Tags];
            IconId = backup.IconId;
            Expires = backup.Expires;
            ExpiryTime = backup.ExpiryTime;
        }

        private long ApproximateSize() =>
            Strings.Sum(kv => 2L * (kv.Key.Length + kv.Value.Length)) + Binaries.Sum(kv => 2L * kv.Key.Length + kv.Value.Length)
            + Tags.Sum(t => 2L * t.Length) + CustomData.Sum(kv => 2L * (kv.Key.Length + kv.Value.Length));
    }
}
