/*
 * The security page of the open vault: conflicted copies a sync tool left beside the vault file
 * (reviewed by a trial merge, then merged), the key-derivation advice, keys left in notes (moved
 * to protected fields one by one or all selected at once), project tags another program dropped,
 * password findings grouped by problem, and the reminders due. Refresh reads them all from the
 * session's vault; writes go through AppVaultSession.Write so each is saved. Dismissals are kept
 * in recommendations.json under the qualelia home, so they outlast the session.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Controls;
using Qualelia.App.Session;
using Qualelia.Core;
using Qualelia.Core.Audit;
using Qualelia.Core.Recommendations;
using Qualelia.Core.Settings;

namespace Qualelia.App.ViewModels;

internal sealed partial class RecommendationsViewModel : ObservableObject
{
    /// <summary>
    /// Kind under which the key-derivation advice is dismissed. Its dismissal has an empty entry
    /// because it concerns the whole vault, and it is keyed by the derivation's Name, so a vault
    /// whose derivation changes to another Name shows the advice again.
    /// </summary>
    private const string KeyDerivationKind = "key-derivation";
    private readonly AppVaultSession _session;
    private readonly Func<Uri, Task<bool>>? _openPage;
    /// <summary>
    /// Finds conflicted copies beside the vault; Look fills Found on each Refresh, and the instance
    /// lives as long as the page.
    /// </summary>
    private readonly ConflictedCopies _copies = new();
    /// <summary>
    /// The dismissals as last loaded, reloaded from the file on every Refresh; Record edits this
    /// list and writes it back whole.
    /// </summary>
    private List<Dismissal> _dismissals = [];
    /// <summary>
    /// The vault's items keyed by Uuid with ordinal comparison, rebuilt on each Refresh; items
    /// without a Uuid are left out, so MarkOf finds no mark for them.
    /// </summary>
    private Dictionary<string, VaultEntry> _entries = new(StringComparer.Ordinal);

    /// <summary>
    /// Reads every check at once, so the page is filled before it is shown; without openPage,
    /// OpenPageAsync does nothing.
    /// </summary>
    internal RecommendationsViewModel(AppVaultSession session, Func<Uri, Task<bool>>? openPage = null, TimeProvider? clock = null)
    {
        ArgumentNullException.ThrowIfNull(session);
        _session = session;
        _openPage = openPage;
        Clock = clock ?? TimeProvider.System;
        Refresh();
    }

    internal TimeProvider Clock { get; }

    /// <summary>How many days ahead an expiry is reminded of: Settings › Expiry reminders as saved, 0 for off.</summary>
    internal int ExpiryDays => AppSettings.Load(QualeliaHome.SettingsPath(_session.Home)).ExpiryReminderDays;

    /// <summary>Asked to open an item (its place in the vault); <c>true</c> when to edit its password.</summary>
    internal event EventHandler<(EntryName Entry, bool ChangePassword)>? OpenRequested;

    /// <summary>A conflicted copy was merged into the vault, which may now hold other items.</summary>
    internal event EventHandler? Merged;

    /// <summary>
    /// The page's own header is hidden when it is embedded in another view; IsEmbedded raises this
    /// property when it changes.
    /// </summary>
    public bool ShowsHeader => !IsEmbedded;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowsHeader))]
    public partial bool IsEmbedded { get; set; }

    // One vault per session for now: the picker and the other vaults' checks wait for the vault set.
    public IReadOnlyList<string> Vaults => _session.VaultPath is { } path ? [path] : [];

    /// <summary>
    /// Writes are ignored: the selection is always the single vault path, or null when the session
    /// has none.
    /// </summary>
    public string? SelectedVault { get => Vaults.FirstOrDefault(); set { } }

    /// <summary>
    /// Vaults holds at most one path, so the picker stays hidden.
    /// </summary>
    public bool ShowsVaultPicker => Vaults.Count > 1;

    public bool ShowsAllVaults => false;

    public IReadOnlyList<RecommendationsViewModel> OtherVaults => [];

    /// <summary>
    /// The vault file's name without its extension, e.g. a path ending in "family.vault" gives
    /// "family"; empty when there is no vault path.
    /// </summary>
    public string VaultTitle => Path.GetFileNameWithoutExtension(_session.VaultPath ?? string.Empty);

    /// <summary>
    /// Rows are kept across refreshes by path, so a copy found again keeps its review text, message
    /// and busy state.
    /// </summary>
    public ObservableCollection<ConflictedCopyRow> ConflictedCopies { get; } = [];

    /// <summary>
    /// Changes to the collection do not raise this, so Refresh and MergeAsync raise it by hand
    /// after they change it.
    /// </summary>
    public bool HasConflictedCopies => ConflictedCopies.Count > 0;

    // The session keeps no key file path, so there is no key file to warn about.
    public bool ShowsFragileKeyFile => false;

    public string FragileKeyFileMessage => string.Empty;

    public bool CanDismissFragileKeyFile => false;

    public bool CanReviewFragileKeyFileAgain => false;

    /// <summary>
    /// Neither command can execute; they exist only for the view to bind to.
    /// </summary>
    public RelayCommand DismissFragileKeyFileCommand { get; } = new(() => { }, () => false);

    public RelayCommand ReviewFragileKeyFileAgainCommand { get; } = new(() => { }, () => false);

    /// <summary>
    /// Changing the derivation re-evaluates every key-derivation property and IsEmpty.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowsKeyDerivation), nameof(KeyDerivationSummary), nameof(StrengthenConfirmationText),
        nameof(CanAskStrengthen), nameof(CanDismissKeyDerivation), nameof(CanReviewKeyDerivationAgain), nameof(IsEmpty))]
    public partial VaultKeyDerivation? KeyDerivation { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAskStrengthen), nameof(CanDismissKeyDerivation), nameof(CanReviewKeyDerivationAgain))]
    public partial bool KeyDerivationDismissed { get; private set; }

    /// <summary>
    /// AskStrengthen sets this to show the confirmation, CancelStrengthen clears it, and Strengthen
    /// clears it before writing.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAskStrengthen))]
    public partial bool IsConfirmingStrengthen { get; set; }

    /// <summary>
    /// Null or an already strong derivation hides the whole section.
    /// </summary>
    public bool ShowsKeyDerivation => KeyDerivation is { IsWeakerThanQualelias: true };

    public string KeyDerivationSummary => KeyDerivation is { } now ? UseText.KeyDerivationNowAndAfter(now) : string.Empty;

    public string StrengthenConfirmationText =>
        "Strengthening saves the vault with the new settings. Other apps that open it must support them; unlocking takes a little longer.";

    /// <summary>
    /// True only while the advice shows, is not dismissed and the confirmation is not open; e.g.
    /// after AskStrengthen it turns false until the confirmation is cancelled or confirmed.
    /// </summary>
    public bool CanAskStrengthen => ShowsKeyDerivation && !KeyDerivationDismissed && !IsConfirmingStrengthen;

    public bool CanDismissKeyDerivation => ShowsKeyDerivation && !KeyDerivationDismissed;

    public bool CanReviewKeyDerivationAgain => ShowsKeyDerivation && KeyDerivationDismissed;

    /// <summary>
    /// One status line for the whole page, set by Move, Restore, Strengthen, MergeAsync and
    /// OpenPageAsync; Refresh leaves it as it is.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMessage))]
    public partial string? Message { get; set; }

    public bool HasMessage => !string.IsNullOrEmpty(Message);

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasRecommendations), nameof(HasSelectableRecommendations), nameof(OffersBulkMove), nameof(IsEmpty))]
    public partial IReadOnlyList<RecommendationRow> Recommendations { get; private set; } = [];

    public bool HasRecommendations => Recommendations.Count > 0;

    /// <summary>
    /// True only with two or more rows still needing review, e.g. 2 pending and 3 dismissed gives
    /// true, while 1 pending gives false, since one row has its own Move.
    /// </summary>
    public bool HasSelectableRecommendations => Recommendations.Count(row => row.NeedsReview) > 1;

    public bool OffersBulkMove => HasSelectableRecommendations;

    /// <summary>
    /// Raised here only by SelectAll; Recommendations changing does not notify it.
    /// </summary>
    public bool HasSelectedKeys => Recommendations.Any(row => row.IsSelected && row.NeedsReview);

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasLostTags), nameof(IsEmpty))]
    public partial IReadOnlyList<LostTagRow> LostTags { get; private set; } = [];

    public bool HasLostTags => LostTags.Count > 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPasswordGroups), nameof(IsEmpty))]
    public partial IReadOnlyList<PasswordGroup> PasswordGroups { get; private set; } = [];

    public bool HasPasswordGroups => PasswordGroups.Count > 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasReminderGroups), nameof(IsEmpty))]
    public partial IReadOnlyList<ReminderGroup> ReminderGroups { get; private set; } = [];

    public bool HasReminderGroups => ReminderGroups.Count > 0;

    /// <summary>
    /// True only when every section is empty.
    /// </summary>
    public bool IsEmpty => !HasConflictedCopies && !ShowsKeyDerivation && !HasRecommendations && !HasLostTags
        && !HasPasswordGroups && !HasReminderGroups;

    /// <summary>Reads every check again from the open vault and the dismissals file.</summary>
    [RelayCommand]
    internal void Refresh()
    {
        // A locked session reads nothing, and the lists keep what they held.
        if (_session.Unlocked is not { } vault)
            return;
        // A missing or unreadable dismissals file counts as no dismissals, so every finding shows
        // as needing review.
        _dismissals = RecommendationDismissals.TryLoad(DismissalsPath, out var kept) ? [.. kept] : [];
        _entries = vault.ReadEntries().Where(entry => entry.Uuid is not null).ToDictionary(entry => entry.Uuid!, StringComparer.Ordinal);
        // One instant serves both the password and the reminder checks, so they judge expiry
        // against the same time.
        var now = Clock.GetUtcNow();

        _copies.Look(vault);
        // Old rows are indexed by path before the clear, so a copy still on disk gets its earlier
        // row back and a copy now gone loses its row.
        var reviewed = ConflictedCopies.ToDictionary(row => row.Path, StringComparer.Ordinal);
        ConflictedCopies.Clear();
        foreach (var path in _copies.Found)
            ConflictedCopies.Add(reviewed.GetValueOrDefault(path) ?? new ConflictedCopyRow(this, path));
        // Clear and Add do not notify HasConflictedCopies, so it is raised here.
        OnPropertyChanged(nameof(HasConflictedCopies));

        KeyDerivation = vault.KeyDerivation;
        // Looked up with the same empty entry and Name that DismissKeyDerivation records.
        KeyDerivationDismissed = IsDismissed(string.Empty, KeyDerivationKind, KeyDerivation.Name);
        // Each kind string here must match the one SetDismissed builds for that row type, or a
        // dismissal would be saved but never found again.
        Recommendations = [.. NoteKeyCheck.Scan(vault).Select(key => new RecommendationRow(this, key, IsDismissed(key.EntryUuid, "note-key", key.Name)))];
        LostTags = [.. LostProjectTagCheck.Scan(vault).Select(lost => new LostTagRow(this, lost, IsDismissed(lost.EntryUuid, "lost-tag", lost.Key)))];
        // Findings are grouped under one heading per problem, with the groups ordered by the
        // problem's value; the dismissal kind is the problem's name.
        PasswordGroups =
        [
            .. PasswordHealthCheck.Scan(vault, now).GroupBy(finding => finding.Problem).OrderBy(group => group.Key)
                .Select(group => new PasswordGroup(PasswordRow.Heading(group.Key), PasswordRow.Reason(group.Key),
                    [.. group.Select(finding => new PasswordRow(this, finding, IsDismissed(finding.EntryUuid, finding.Problem.ToString(), finding.Key)))])),
        ];
        // ExpiryDays loads the settings file on each read, so it is read once here and the scan
        // and the headings use the same number of days.
        var expiryDays = ExpiryDays;
        ReminderGroups =
        [
            .. ItemReminderCheck.Scan(vault, now, expiryDays).GroupBy(reminder => reminder.Reason).OrderBy(group => group.Key)
                .Select(group => new ReminderGroup(ReminderRow.Heading(group.Key), ReminderRow.Reason(group.Key, expiryDays),
                    [.. group.Select(reminder => new ReminderRow(this, reminder, IsDismissed(reminder.EntryUuid, "reminder", reminder.Key)))])),
        ];
        // The sections above do not all notify IsEmpty, the conflicted copies among them, so it is
        // raised once at the end.
        OnPropertyChanged(nameof(IsEmpty));
    }

    /// <summary>The item's title as shown.</summary>
    internal string? Named(EntryName entry) => EntryNameSanitizer.Sanitize(entry.Title, EntryNameSanitizer.MaximumLength).Text;

    /// <summary>The mark the item wears on the board, or null when it is gone.</summary>
    internal ItemMark? MarkOf(string uuid) =>
        _entries.TryGetValue(uuid, out var entry) ? ItemMarks.Of(entry.Url, EntryKinds.Of(entry), false) : null;

    /// <summary>The item's place as shown: group path and title.</summary>
    internal static string Shown(EntryName entry) => EntryNameSanitizer.Sanitize(entry.ToString(), 256).Text;

    /// <summary>
    /// Rows of any other type resolve to no item and are ignored.
    /// </summary>
    internal void Open(IRecommendationRow row)
    {
        if (EntryOf(row) is { } entry)
            OpenRequested?.Invoke(this, (entry, false));
    }

    /// <summary>
    /// Asks the view to open the item with its password ready to change.
    /// </summary>
    internal void ChangePassword(PasswordRow row) => OpenRequested?.Invoke(this, (row.Finding.Entry, true));

    /// <summary>
    /// Message is set only when a page and an opener exist and the opener reports failure.
    /// </summary>
    internal async Task OpenPageAsync(ReminderRow row)
    {
        if (row.Finding.Page is { } page && _openPage is not null && !await _openPage(page.Address))
            Message = "The page could not be opened.";
    }

    internal void Dismiss(IRecommendationRow row) => SetDismissed(row, true);

    internal void ReviewAgain(IRecommendationRow row) => SetDismissed(row, false);

    /// <summary>Moves each row's key into a protected field of its item; the first refusal is told in Message.</summary>
    internal void Move(IReadOnlyList<RecommendationRow> rows)
    {
        // Refusals are gathered inside the write, and the write's result is the number moved, e.g.
        // 3 rows with 1 refusal give 2; the second lambda maps that count to true when it is above
        // zero.
        var refusals = new List<NoteKeyRefusalReason>();
        var moved = _session.Write(vault =>
        {
            foreach (var row in rows)
                if (NoteKeyCheck.Move(vault, row.Key) is { } refusal)
                    refusals.Add(refusal);
            return rows.Count - refusals.Count;
        }, count => count > 0);
        // Only the first refusal is told. With none, the session's problem text is used, which is
        // null, clearing Message, when the write went through.
        Message = refusals.Count > 0 ? $"Some keys were not moved: {Said(refusals[0])}." : moved.Problem("move them again");
        // Rebuilding the rows drops the moved keys, and every new row starts unselected.
        Refresh();
    }

    [RelayCommand]
    private void SelectAll()
    {
        // Dismissed rows are never selected, so Move selected cannot move them.
        foreach (var row in Recommendations.Where(row => row.NeedsReview))
            row.IsSelected = true;
        OnPropertyChanged(nameof(HasSelectedKeys));
    }

    [RelayCommand]
    private void MoveSelected() => Move([.. Recommendations.Where(row => row.IsSelected && row.NeedsReview)]);

    internal void Restore(LostTagRow row)
    {
        // AddTag's own true or false is the success test the session applies.
        var result = _session.Write(vault => vault.AddTag(row.Lost.Entry, row.Lost.Tag), added => added);
        Message = result.Problem("restore it again");
        Refresh();
    }

    [RelayCommand]
    private void AskStrengthen() => IsConfirmingStrengthen = true;

    [RelayCommand]
    private void CancelStrengthen() => IsConfirmingStrengthen = false;

    /// <summary>Raises the vault's key derivation to qualelia's own settings and saves it.</summary>
    [RelayCommand]
    internal void Strengthen()
    {
        // The confirmation closes before the write, whatever its outcome.
        IsConfirmingStrengthen = false;
        var result = _session.Write(vault => vault.StrengthenKeyDerivation(), strengthened => strengthened);
        // The success sentence shows only when the session reports no problem.
        Message = result.Problem("strengthen it again") ?? "The vault's password is now protected with stronger settings.";
        Refresh();
    }

    [RelayCommand]
    private void DismissKeyDerivation() => Record(new Dismissal(VaultKey, string.Empty, KeyDerivationKind, KeyDerivation!.Name), true);

    [RelayCommand]
    private void ReviewKeyDerivationAgain() => Record(new Dismissal(VaultKey, string.Empty, KeyDerivationKind, KeyDerivation!.Name), false);

    /// <summary>A trial merge of the copy: what merging it would bring in, nothing changed yet.</summary>
    internal Task ReviewAsync(ConflictedCopyRow row) => Busy(row, vault =>
    {
        // With false the merge is only tried, and its report says what merging would change. A
        // null result clears the row's message; a result without a report shows the refusal.
        var trial = vault.MergeConflictedCopy(row.Path, false);
        if (trial?.Report is not { } report)
            row.Message = trial is null ? null : VaultMergeSave.Refusal(trial.Outcome, trial.Reason);
        else
            row.Review = report.Conflicts.Count == 0 && report.Kept.Count == 0
                ? "Merging brings in what the copy has that this vault lacks."
                : $"Merging brings in what the copy has that this vault lacks; {report.Conflicts.Count + report.Kept.Count} items changed on both sides keep the other version in their history.";
    });

    /// <summary>Merges the copy into the vault and saves (the file as it was is kept among the backups), then deletes the copy so it is not offered again.</summary>
    internal Task MergeAsync(ConflictedCopyRow row) => Busy(row, vault =>
    {
        // Saved and Unchanged both end the copy's life: its file is deleted and its row removed.
        // Any other outcome keeps the file and shows the refusal on the row, and a null result
        // changes nothing.
        var merge = vault.MergeConflictedCopy(row.Path, true);
        if (merge is { Outcome: VaultMergeSaveOutcome.Saved or VaultMergeSaveOutcome.Unchanged })
        {
            File.Delete(row.Path);
            Message = $"Merged {row.Name} into the vault.";
            ConflictedCopies.Remove(row);
            OnPropertyChanged(nameof(HasConflictedCopies));
            // Listeners are told because the merge may have brought in items the rest of the app
            // must show.
            Merged?.Invoke(this, EventArgs.Empty);
        }
        else if (merge is not null)
            row.Message = VaultMergeSave.Refusal(merge.Outcome, merge.Reason);
    });

    /// <summary>
    /// Runs the step synchronously and returns a task that is already complete. A locked session
    /// does nothing. The row shows busy while the step runs, is cleared by the finally even if the
    /// step throws, and the page refreshes afterwards.
    /// </summary>
    private Task Busy(ConflictedCopyRow row, Action<Vault> step)
    {
        if (_session.Unlocked is not { } vault)
            return Task.CompletedTask;
        row.Busy = true;
        try
        {
            step(vault);
        }
        finally
        {
            row.Busy = false;
        }
        Refresh();
        return Task.CompletedTask;
    }

    private string DismissalsPath => QualeliaHome.RecommendationsPath(_session.Home);

    /// <summary>
    /// The session identity's key scopes every dismissal to this vault, so dismissing in one vault
    /// does not hide the same finding in another.
    /// </summary>
    private string VaultKey => _session.Identity?.Key ?? string.Empty;

    /// <summary>
    /// Looks for a dismissal built from the same four parts that Record saved.
    /// </summary>
    private bool IsDismissed(string entry, string kind, string key) =>
        _dismissals.Contains(new Dismissal(VaultKey, entry, kind, key));

    private void SetDismissed(IRecommendationRow row, bool dismissed)
    {
        // The kinds here repeat those Refresh looks up: the problem's name, "reminder", "lost-tag"
        // and "note-key".
        var dismissal = row switch
        {
            PasswordRow password => new Dismissal(VaultKey, password.Finding.EntryUuid, password.Finding.Problem.ToString(), password.Finding.Key),
            ReminderRow reminder => new Dismissal(VaultKey, reminder.Finding.EntryUuid, "reminder", reminder.Finding.Key),
            LostTagRow lost => new Dismissal(VaultKey, lost.Lost.EntryUuid, "lost-tag", lost.Lost.Key),
            RecommendationRow key => new Dismissal(VaultKey, key.Key.EntryUuid, "note-key", key.Key.Name),
            _ => null,
        };
        if (dismissal is not null)
            Record(dismissal, dismissed);
    }

    private void Record(Dismissal dismissal, bool dismissed)
    {
        // Removing first means dismissing twice never stores a duplicate, and review again is the
        // removal alone.
        _dismissals.Remove(dismissal);
        if (dismissed)
            _dismissals.Add(dismissal);
        // The whole list is saved, then Refresh rebuilds the rows with the new flag.
        RecommendationDismissals.Save(DismissalsPath, _dismissals);
        Refresh();
    }

    private static EntryName? EntryOf(IRecommendationRow row) => row switch
    {
        PasswordRow password => password.Finding.Entry,
        ReminderRow reminder => reminder.Finding.Entry,
        LostTagRow lost => lost.Lost.Entry,
        RecommendationRow key => key.Key.Entry,
        _ => null,
    };

    /// <summary>
    /// Any reason not named above reads as the key named twice.
    /// </summary>
    private static string Said(NoteKeyRefusalReason reason) => reason switch
    {
        NoteKeyRefusalReason.EntryGone => "the item is gone",
        NoteKeyRefusalReason.NotesChanged => "the notes changed since they were read",
        NoteKeyRefusalReason.FieldHoldsOtherValue => "the item already has a field of that name with another value",
        _ => "the notes name the same key twice",
    };
}
