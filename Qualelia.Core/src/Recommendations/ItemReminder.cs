/*
 * Decides which vault entries need a reminder today and when the scheduler should look again. Scan
 * and NextChange each read fresh facts from the vault and apply the same expiry window. The
 * instant NextChange returns is therefore one at which Scan's output for some entry starts or
 * stops: the window opening adds an expiry reminder, and the expiry itself removes it.
 * Needs-update reminders depend only on a flag, so they never drive the schedule.
 */
using System.Globalization;

namespace Qualelia.Core.Recommendations;

/// <summary>One entry owing attention today: a credential close to its expiry, or one filed as
/// needing an update. Its <see cref="Key"/> does not depend on UI state, so the reminder recurs
/// until the condition clears and stays stable across restarts.</summary>
/// <param name="Entry">The entry's place in the vault.</param>
/// <param name="EntryUuid">The entry's identifier — what the projected items record.</param>
/// <param name="Reason">Which of the two conditions holds.</param>
/// <param name="When">The expiry instant, for <see cref="ReminderReason.ExpiresSoon"/>; the
/// tagging instant (when recorded) for <see cref="ReminderReason.NeedsUpdate"/>.</param>
/// <param name="Page">Where to create a replacement, inferred from the entry's URL; null when none
/// can be.</param>
public sealed record ItemReminder(EntryName Entry, string EntryUuid, ReminderReason Reason, DateTimeOffset? When, NewCredentialPage? Page)
{
    /// <summary>An identity independent of UI state: the reason and the instant in round-trip
    /// format. The reason is part of the key because two conditions can share an instant.</summary>
    public string Key =>
        string.Create(CultureInfo.InvariantCulture,
            $"{(Reason == ReminderReason.ExpiresSoon ? "expires" : "needs-update")}@{When?.UtcDateTime:O}");
}

/// <summary>What the vault reports about one entry for the reminder scan.</summary>
internal sealed record EntryReminderFacts(EntryName Entry, string Uuid, string Url, ItemKind Kind,
    DateTimeOffset? Expires, bool Excluded, bool NeedsUpdate, DateTimeOffset? TaggedSince);

/// <summary>Scans a vault for the reminders due today.</summary>
public static class ItemReminderCheck
{
    /// <summary>The entries due attention today, in vault order: one that expires within
    /// <paramref name="expiryDays"/> (a window of 0 disables expiry reminders), and one filed as
    /// needing an update. An entry may carry both. Expired and excluded entries are never due by
    /// expiry.</summary>
    public static IReadOnlyList<ItemReminder> Scan(Vault vault, DateTimeOffset now, int expiryDays)
    {
        ArgumentNullException.ThrowIfNull(vault);
        // Zero is allowed and switches expiry reminders off; a negative window is rejected rather
        // than treated as zero.
        ArgumentOutOfRangeException.ThrowIfNegative(expiryDays);

        var due = new List<ItemReminder>();
        foreach (var facts in vault.ReadReminderFacts())
        {
            // The window is open at now and closed at now plus the window. With now at day 0 and a
            // 7-day window, an expiry at exactly day 7 is due, while one at day 0 counts as
            // expired and is not.
            if (expiryDays > 0 && !facts.Excluded && facts.Expires is { } expires
                && expires > now && expires <= now.AddDays(expiryDays))
            {
                due.Add(new ItemReminder(facts.Entry, facts.Uuid,
                    ReminderReason.ExpiresSoon, expires, NewCredentialPages.For(facts.Url, facts.Kind)));
            }

            // Checked independently of the expiry test, so one entry can yield two reminders with
            // different reasons; When may be null here, and Key then ends right after the @.
            if (facts.NeedsUpdate)
                due.Add(new ItemReminder(facts.Entry, facts.Uuid,
                    ReminderReason.NeedsUpdate, facts.TaggedSince, NewCredentialPages.For(facts.Url, facts.Kind)));
        }
        return due;
    }

    /// <summary>When the next reminder falls due, for the scheduler: the start of an expiry's
    /// reminder window (expiry − <paramref name="expiryDays"/> when that lies in the future), or its
    /// expiry when the window is disabled or has passed; null when nothing lies ahead. A
    /// needs-update item carries no future instant of its own.</summary>
    public static DateTimeOffset? NextChange(Vault vault, DateTimeOffset now, int expiryDays)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentOutOfRangeException.ThrowIfNegative(expiryDays);

        DateTimeOffset? next = null;
        foreach (var facts in vault.ReadReminderFacts())
        {
            // Only future, non-excluded expiries can schedule anything; needs-update state is not
            // consulted.
            if (facts.Excluded || facts.Expires is not { } expires || expires <= now)
                continue;
            var windowStart = expires.AddDays(-expiryDays);
            // With now at day 0 and a 7-day window, an expiry at day 10 gives a window start of
            // day 3, which is returned. An expiry at day 5 gives a window start of day −2, already
            // past, so day 5 itself is returned, the moment its reminder ends.
            var fallDue = expiryDays > 0 && windowStart > now ? windowStart : expires;
            // Keeps the earliest instant over all entries; next stays null when no entry
            // qualifies.
            if (next is null || fallDue < next.Value)
                next = fallDue;
        }
        return next;
    }
}
