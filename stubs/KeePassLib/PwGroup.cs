// Stand-in for KeePassLib (not served on NuGet), written for this project: a group of entries and subgroups.
using KeePassLib.Collections;
using KeePassLib.Interfaces;

namespace KeePassLib
{
    public sealed class PwGroup : ITimeLogger
    {
        public PwGroup(bool createNewUuid, bool setTimes)
        {
            Uuid = createNewUuid ? new PwUuid(true) : PwUuid.Zero;
            if (setTimes) CreationTime = LastModificationTime = LastAccessTime = LocationChanged = DateTime.UtcNow;
        }

        public PwGroup(bool createNewUuid, bool setTimes, string name, PwIcon icon) : this(createNewUuid, setTimes)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            IconId = icon;
        }

        public PwUuid Uuid { get; set; }
        public string Name { get; set; } = "";
        public string Notes { get; set; } = "";
        public PwIcon IconId { get; set; } = PwIcon.Folder;
        public bool IsExpanded { get; set; } = true;
        public PwGroup? ParentGroup { get; set; }
        public PwObjectList<PwGroup> Groups { get; } = new();
        public PwObjectList<PwEntry> Entries { get; } = new();
        public StringDictionaryEx CustomData { get; set; } = new();

        public DateTime CreationTime { get; set; }
        public DateTime LastModificationTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public DateTime ExpiryTime { get; set; }
        public bool Expires { get; set; }
        public ulong UsageCount { get; set; }
        public DateTime LocationChanged { get; set; }

        public void AddGroup(PwGroup g, bool takeOwnership)
        {
            Groups.Add(g);
            if (takeOwnership) g.ParentGroup = this;
        }

        public void AddEntry(PwEntry e, bool takeOwnership)
        {
            Entries.Add(e);
            if (takeOwnership) e.ParentGroup = this;
        }

        /// <summary>This group, or the subgroup (searched recursively or only one level down) with the UUID.</summary>
        public PwGroup? FindGroup(PwUuid uuid, bool searchRecursive)
        {
            if (Uuid.Equals(uuid)) return this;
            foreach (var g in Groups)
                if ((searchRecursive ? g.FindGroup(uuid, true) : g.Uuid.Equals(uuid) ? g : null) is { } found)
                    return found;
            return null;
        }

        public PwEntry? FindEntry(PwUuid uuid, bool searchRecursive) =>
            (searchRecursive ? GetEntries(true) : Entries).FirstOrDefault(e => e.Uuid.Equals(uuid));

        /// <summary>This group's entries, followed (when recursive) by those of each subgroup in order.</summary>
        public PwObjectList<PwEntry> GetEntries(bool recursive)
        {
            var list = new PwObjectList<PwEntry>();
            foreach (var e in Entries) list.Add(e);
            if (recursive)
                foreach (var g in GetGroups(true))
                    foreach (var e in g.Entries) list.Add(e);
            return list;
        }

        /// <summary>The subgroups, depth first (each group before its own subgroups) when recursive.</summary>
        public PwObjectList<PwGroup> GetGroups(bool recursive)
        {
            var list = new PwObjectList<PwGroup>();
            void Walk(PwGroup parent)
            {
                foreach (var g in parent.Groups)
                {
                    list.Add(g);
                    if (recursive) Walk(g);
                }
            }
            Walk(this);
            return list;
        }

        /// <summary>Whether <paramref name="g"/> is an ancestor of this group.</summary>
        public bool IsContainedIn(PwGroup g)
        {
            for (var p = ParentGroup; p is not null; p = p.ParentGroup)
                if (ReferenceEquals(p, g)) return true;
            return false;
        }

        /// <summary>
        /// Only sets this group's times, unlike KeePassLib, whose Touch(bool) also increments
        /// UsageCount and touches each parent group.
        /// </summary>
        public void Touch(bool modified)
        {
            LastAccessTime = DateTime.UtcNow;
            if (modified) LastModificationTime = LastAccessTime;
        }
    }
}
