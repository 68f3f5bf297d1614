/*
 * One line of the activity log as the log screen lists it, made from an audit entry: when it ran
 * (with a day header where a new day begins), the agent that asked, what it did, the item it
 * reached for, where, and how it ended, coloured by its tone; whether the line was changed after
 * it was written, and whether a checkpoint stands behind it.
 */
using System.Globalization;
using Qualelia.App.Resources;
using Qualelia.Core.Audit;

namespace Qualelia.App.ViewModels;

/// <summary>One activity-log row.</summary>
internal sealed record LogRow(AuditEntry Entry, DateTimeOffset? At, LogTone Tone)
{
    /// <summary>The day this row begins, where it is the first of its day in the list.</summary>
    internal string DayHeader { get; init; } = string.Empty;

    internal bool ShowDayHeader => DayHeader.Length > 0;

    internal string Time => At?.ToLocalTime().ToString("HH:mm:ss", CultureInfo.CurrentCulture) ?? string.Empty;

    internal string Timestamp => Entry.Timestamp;

    internal string Caller => Entry.Label ?? Entry.Client ?? Strings.You;

    internal string Action => Entry.Tool switch
    {
        AuditTools.List => "Listed names",
        AuditTools.Credential => "Asked for a value",
        AuditTools.Run => "Ran with an environment",
        AuditTools.AccessChange => "Changed rules",
        AuditTools.Edit => "Edited from a terminal",
        AuditTools.Merge => "Merged the vault",
        AuditTools.Browser => "Filled in a browser",
        AuditTools.Save => "Saved a value",
        AuditTools.ItemChange => "Changed an item",
        AuditTools.Find => "Searched",
        AuditTools.Set => "Asked for a linked set",
        AuditTools.Summary or AuditTools.Removed or AuditTools.Compaction => "Kept the log",
        _ => Entry.Tool,
    };

    internal bool SubjectIsPlaceholder => string.IsNullOrEmpty(Entry.Entry);

    internal string Subject => Entry.Entry ?? "—";

    internal string FullSubject => Entry.Entry ?? string.Empty;

    internal bool ShowFullSubject => !SubjectIsPlaceholder;

    internal string Where => Entry.Vault ?? string.Empty;

    internal string WhereTip => Entry.Vault is { } vault ? "Vault " + vault : string.Empty;

    internal string Result => (Entry.Decision == AuditDecision.Granted ? "Allowed" : "Denied")
        + (Entry.Method.Length > 0 ? " · " + Entry.Method.Replace('_', ' ') : string.Empty);

    internal bool Ok => Tone == LogTone.Ok;

    internal bool Danger => Tone == LogTone.Danger;

    internal bool Info => Tone == LogTone.Info;

    internal bool Muted => Tone == LogTone.Muted;

    /// <summary>Whether the line is not what was written there.</summary>
    internal bool Edited { get; init; }

    internal string Note => Edited ? "This line was changed after it was written." : string.Empty;

    /// <summary>Whether the answer came from an earlier "Always allow" rather than a prompt now.</summary>
    internal bool ServedFromEarlierApproval => Entry.Method == "always_allowed";

    /// <summary>Whether no checkpoint stands behind the line.</summary>
    internal bool CannotVouch { get; init; }

    internal string Purpose => Entry.Reason;

    internal string AccessibleName => $"{Time} {Caller} {Action} {FullSubject} {Result}";

    /// <summary>The row of <paramref name="entry"/>, toned by its outcome.</summary>
    internal static LogRow Of(AuditEntry entry) => new(entry,
        DateTimeOffset.TryParse(entry.Timestamp, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at) ? at : null,
        entry.Decision == AuditDecision.Granted ? LogTone.Ok
        : entry.Method is "vault_locked" or "no_session" or "no_approver" or "undeliverable" ? LogTone.Info
        : entry.Method is "cancelled" or "timed_out" or "unchanged" ? LogTone.Muted
        : LogTone.Danger);
}
