/*
 * Facts for reminders: each item's expiry and needs-update mark, and the project tags another
 * program took off items (qualelia notes the project tags it leaves on each item; one missing
 * since is lost, dated by the item's last change).
 */
using System.Globalization;
using KeePassLib;
using Qualelia.Core.Recommendations;

namespace Qualelia.Core;

public sealed partial class Vault
{
    /// <summary>Each item's expiry and needs-update mark.</summary>
    internal IEnumerable<EntryReminderFacts> ReadReminderFacts() =>
    [
        .. Items().Select(entry => new EntryReminderFacts(NameOf(entry), entry.Uuid.ToHexString(),
            entry.Strings.ReadSafe(PwDefs.UrlField), ToVaultEntry(entry).Kind, entry.Expires ? Utc(entry.ExpiryTime) : null,
            IsExcluded(entry), entry.Tags.Contains(NeedsUpdateTag),
            DateTimeOffset.TryParse(entry.CustomData.Get(NeedsUpdateSinceKey), CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out var since) ? since : null)),
    ];

    /// <summary>Project tags qualelia left on items that are no longer there.</summary>
    public IEnumerable<LostProjectTag> ReadLostProjectTags() =>
    [
        .. AllEntries(false).SelectMany(entry => (entry.CustomData.Get(ProjectTagsKey) ?? string.Empty)
            .Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Where(tag => !entry.Tags.Contains(tag, StringComparer.Ordinal))
            .Select(tag => (Entry: entry, Reading: ProjectTag.Read(tag)))
            .Where(lost => lost.Reading.Project is not null)
            .Select(lost => new LostProjectTag(NameOf(lost.Entry), lost.Entry.Uuid.ToHexString(), lost.Reading.Tag,
                lost.Reading.Project!, lost.Reading.Environment, lost.Reading.Protects,
                DateTime.SpecifyKind(lost.Entry.LastModificationTime, DateTimeKind.Utc)))),
    ];
}
