/*
 * Turns vault reminder findings and backups into display rows. Each ReminderRow reads the entry
 * name and mark from its owning RecommendationsViewModel once, at construction. Its four commands
 * call back into that owner and pass the row itself. Labels, detail text and screen-reader
 * descriptions are worked out from the finding each time they are read. BackupRow pairs a backup
 * with a damaged flag and builds its local-time label once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Controls;
using Qualelia.App.Globalization;
using Qualelia.Core;
using Qualelia.Core.Recommendations;

namespace Qualelia.App.ViewModels;

internal sealed record ReminderGroup(
    string Heading,
    string Reason,
    IReadOnlyList<ReminderRow> Rows);
internal sealed class ReminderRow : IRecommendationRow
{
    /// <summary>
    /// Both owner and finding must be non-null. Later changes inside the owner do not update Entry
    /// or Mark.
    /// </summary>
    internal ReminderRow(RecommendationsViewModel owner, ItemReminder finding, bool isDismissed)
    {
        ArgumentNullException.ThrowIfNull(owner);
        ArgumentNullException.ThrowIfNull(finding);
        Finding = finding;
        IsDismissed = isDismissed;
        Entry = owner.Named(finding.Entry);
        Mark = owner.MarkOf(finding.EntryUuid);
        OpenCommand = new RelayCommand(() => owner.Open(this));
        // The command can run only while the finding has a page.
        OpenPageCommand = new AsyncRelayCommand(() => owner.OpenPageAsync(this), () => HasPage);
        DismissCommand = new RelayCommand(() => owner.Dismiss(this));
        ReviewAgainCommand = new RelayCommand(() => owner.ReviewAgain(this));
    }
    internal ItemReminder Finding { get; }
    public string Entry { get; }
    internal ItemMark? Mark { get; }
    internal static string Heading(ReminderReason reason)
        => reason is ReminderReason.ExpiresSoon ? "Expires soon" : "Marked as needing an update";
    /// <summary>
    /// Only a UUID of 32 hex digits with no hyphens ("N" format) parses; any other text gives
    /// Guid.Empty.
    /// </summary>
    internal Guid Hue => Guid.TryParseExact(Finding.EntryUuid, "N", out var uuid) ? uuid
        : Guid.Empty;
    /// <summary>
    /// A finding with no date gives an empty Detail, so HasDetail is false.
    /// </summary>
    public string Detail => Finding.When is { } date
        ? Finding.Reason is ReminderReason.ExpiresSoon ? UseText.Expires(date) : UseText.Marked(date)
        : string.Empty;
    public bool HasDetail => Detail.Length > 0;
    internal string EntryPath => RecommendationsViewModel.Shown(Finding.Entry);
    /// <summary>
    /// An expiryDays of 1 gives the singular sentence; 7 gives "within the next 7 days". The
    /// invariant culture fixes how the number is written.
    /// </summary>
    internal static string Reason(ReminderReason reason, int expiryDays) => reason is ReminderReason.ExpiresSoon
        ? expiryDays != 1
            ? string.Create(CultureInfo.InvariantCulture, $"Their expiry date is within the next {expiryDays} days.")
            : "Their expiry date is within the next day."
        : "Tagged needs-update by you or an agent.";
    public bool HasPage => Finding.Page is not null;
    /// <summary>
    /// A null Page also falls to the default arm.
    /// </summary>
    public string PageLabel => Finding.Page?.Kind switch
    {
        NewCredentialPageKind.Provider => "Open key page",
        NewCredentialPageKind.ChangePassword => "Open password page",
        _ => "Open URL",
    };
    internal string PageAddress => Finding.Page is { } page
        ? DisplayTextSanitizer.Sanitize(page.Address.AbsoluteUri, DisplayTextSanitizer.MaximumLength).Text : string.Empty;
    public bool IsDismissed { get; }
    public bool NeedsReview => !IsDismissed;
    internal string StateLabel => IsDismissed
        ? "Dismissed"
        : "Needs review";
    /// <summary>
    /// With an empty Detail the text reads, for example, "Expires soon: Mail, , needs review".
    /// </summary>
    public string Description => $"{Heading(Finding.Reason)}: {Entry}, {Detail}, {StateLabel.ToLowerInvariant()}";
    public string PageDescription => $"{PageLabel} for {Entry}: {PageAddress}";
    public RelayCommand OpenCommand { get; }
    public AsyncRelayCommand OpenPageCommand { get; }
    public RelayCommand DismissCommand { get; }
    public RelayCommand ReviewAgainCommand { get; }
}
internal sealed class BackupRow
{
    public BackupRow(VaultBackup backup, bool isDamaged)
    {
        Backup = backup;
        // The time is converted to local time before it is formatted.
        Taken = PersonTime.Moment(backup.TakenAt.ToLocalTime());
        IsDamaged = isDamaged;
    }

    internal VaultBackup Backup { get; }
    internal string Taken { get; }
    internal string Label => "Backup from " + Taken;
    internal bool IsDamaged { get; }
    public override string ToString() => IsDamaged
        ? Label + ", damaged" : Label;
}
