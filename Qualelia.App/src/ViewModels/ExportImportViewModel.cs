/*
 * Reads a chosen file in the background through a list of export readers, shows a plan of where
 * each item would land in the unlocked vault, and writes that plan on confirm. State moves from
 * Reading to either Unreadable or Previewing, then to Imported, and always ends at Closed. Lay
 * rebuilds the plan and refills Rows and NotImported whenever the destination or the skip choice
 * changes while previewing. Every way out goes through Dispose, which releases the source,
 * detaches from the session's Locked event and raises Closed: Cancel, a vault lock, and the host
 * all use it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Session;
using Qualelia.Core;
using Qualelia.Core.Import;

namespace Qualelia.App.ViewModels;

/// <summary>
/// The dialog after a chosen file can be read as an export. It can disagree with
/// the chooser about what the file is, so what it reports is what was read, not what it was filed
/// as; a file it cannot read is refused here rather than back at the chooser, because the chooser is
/// long gone by then.
/// </summary>
/// <remarks>
/// It holds only the parsed source and the plan laid out from it. A lock simply closes it, letting
/// no pending write reach a vault the user can no longer open.
/// </remarks>
internal sealed partial class ExportImportViewModel : ObservableObject, IDisposable
{
    private readonly AppVaultSession _session;
    private readonly string _path;
    private readonly IReadOnlyList<IExportReader> _readers;
    private readonly Action<string> _announce;
    private readonly Func<Task>? _chooseAnother;
    private readonly Action<Action>? _post;
    /// <summary>
    /// Caches the single read task, so ReadAsync hands every caller the same one.
    /// </summary>
    private Task? _reading;
    /// <summary>
    /// Owned here: it is disposed on close or once an import is saved, and null means there is
    /// nothing left to lay out.
    /// </summary>
    private ExportSource? _source;

    /// <summary>
    /// Backing field for Into. Lay overwrites it with the destination the plan resolved, so it may
    /// differ from what was assigned.
    /// </summary>
    private string _into = string.Empty;

    /// <param name="chooseAnother">
    /// What to do when the file cannot be read as an export. The host knows which chooser is
    /// asking, so it closes this dialog and asks that one again instead.
    /// </param>
    internal ExportImportViewModel(
        AppVaultSession session,
        string path,
        Action<string> announce,
        IReadOnlyList<IExportReader>? readers = null,
        Func<Task>? chooseAnother = null,
        Action<Action>? post = null)
    {
        ArgumentNullException.ThrowIfNull(session);
        ArgumentNullException.ThrowIfNull(path);
        ArgumentNullException.ThrowIfNull(announce);

        _session = session;
        // Resolved once, so FileName, FilePath and the prefix that Why strips all refer to the
        // same file that is opened.
        _path = Path.GetFullPath(path);
        _readers = readers ?? ExportImport.Readers;
        _announce = announce;
        _chooseAnother = chooseAnother;
        _post = post;
        CancelCommand = new RelayCommand(Dispose);
        // The ! depends on the CanExecute predicate, which is false whenever _chooseAnother is
        // null. That predicate is queried again each time State changes.
        ChooseAnotherCommand = new AsyncRelayCommand(
            () => _chooseAnother!(),
            () => CanChooseAnother);
        // Unsubscribed in Dispose, so a closed dialog no longer reacts to locks.
        _session.Locked += OnLocked;
    }

    /// <summary>
    /// Raised only once, as the last step of the first Dispose.
    /// </summary>
    internal event EventHandler? Closed;

    /// <summary>Where each item would land, one row per item the file holds.</summary>
    internal ObservableCollection<ExportPreviewRow> Rows { get; } = new();

    /// <summary>What will not be imported, or was not.</summary>
    internal ObservableCollection<ExportLossRow> NotImported { get; } = new();

    /// <summary>The file's own name, for naming it; the path is reachable separately.</summary>
    internal string FileName => Show(Path.GetFileName(_path));

    /// <summary>The file's full path, laid out for the reader.</summary>
    internal string FilePath => DisplayTextSanitizer.Sanitize(_path, DisplayTextSanitizer.MaximumLength).Text;

    internal bool IsReading => State == ExportDialogState.Reading;

    internal bool IsUnreadable => State == ExportDialogState.Unreadable;

    internal bool IsPreviewing => State == ExportDialogState.Previewing;

    internal bool IsImported => State == ExportDialogState.Imported;

    internal bool CanChooseAnother => IsUnreadable && _chooseAnother is not null;

    internal AsyncRelayCommand ChooseAnotherCommand { get; }

    /// <summary>
    /// Every Is* flag, CardDetail and the two commands derive from this value, so these attributes
    /// re-notify all of them whenever it is set.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsReading), nameof(IsUnreadable), nameof(IsPreviewing), nameof(IsImported), nameof(CanChooseAnother))]
    [NotifyPropertyChangedFor(nameof(CardDetail), nameof(HasTrailingMessage), nameof(HasHeld), nameof(HasNotImported), nameof(CanConfirm))]
    [NotifyCanExecuteChangedFor(nameof(ChooseAnotherCommand), nameof(ConfirmCommand))]
    private partial ExportDialogState State { get; set; }

    /// <summary>
    /// The format the file was read as. Named rather than guessed, because the same file shaped two
    /// ways — a CSV some other tool wrote, a CSV qualelia wrote — is two different imports, and the
    /// preview is where guessing wrong would otherwise only show as the wrong entries landing.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CardDetail))]
    internal partial string Format { get; private set; } = string.Empty;

    /// <summary>How many items the file holds, in the source's own count of them.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CardDetail))]
    internal partial int ItemCount { get; private set; }

    /// <summary>
    /// For example, a previewed CSV holding 3 items shows "CSV · 3 items". Unreadable and Closed
    /// show nothing.
    /// </summary>
    internal string CardDetail => State switch
    {
        ExportDialogState.Reading => "Reading…",
        ExportDialogState.Previewing or ExportDialogState.Imported => Format + " · " + Items(ItemCount),
        _ => string.Empty,
    };

    /// <summary>
    /// The destination, by the same path every other place names an entry: empty is the open
    /// group's. Moving it lays the preview out again, because which entries are duplicates depends
    /// on where they would land.
    /// </summary>
    internal string Into
    {
        get => _into;
        set
        {
            // SetProperty returns false for an unchanged value, so re-assigning the same
            // destination does not re-lay. Null becomes empty, which means the open group.
            if (SetProperty(ref _into, value ?? string.Empty) && IsPreviewing)
                Lay(_into);
        }
    }

    /// <summary>How many items were held back as duplicates of what is already there.</summary>
    internal int HeldCount => Plan?.Rows.Count(row => row.Collision != ExportCollision.None) ?? 0;

    /// <summary>
    /// Counts rows the current plan marks as colliding. With no plan it is 0.
    /// </summary>
    internal bool HasHeld => IsPreviewing && HeldCount > 0;

    /// <summary>What confirming will do, before it is confirmed.</summary>
    internal string Summary => HeldCount switch
    {
        0 => Items(Plan?.Rows.Count ?? 0) + " to import",
        1 => Items(Plan?.Rows.Count ?? 0) + " to import, 1 duplicate",
        _ => Items(Plan?.Rows.Count ?? 0) + " to import, " + HeldCount + " duplicates",
    };

    /// <summary>
    /// Inverse view of SkipHeld. Writes go through SkipHeld, whose attribute raises the change for
    /// this property.
    /// </summary>
    internal bool KeepHeld
    {
        get => !SkipHeld;
        set => SkipHeld = !value;
    }

    /// <summary>
    /// False by default, so duplicates are kept until the user chooses otherwise.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KeepHeld))]
    internal partial bool SkipHeld { get; set; }

    /// <summary>
    /// Outside Previewing the flag is only recorded. The first Lay after the read applies it.
    /// </summary>
    partial void OnSkipHeldChanged(bool value)
    {
        if (IsPreviewing)
            Lay(_into);
    }

    internal string NotImportedLabel => $"Not imported ({NotImported.Count})";

    /// <summary>
    /// Stays visible on the Imported screen, so what was left out is still listed after the import.
    /// </summary>
    internal bool HasNotImported => (IsPreviewing || IsImported) && NotImported.Count > 0;

    /// <summary>
    /// What went wrong, in this screen's own speech: the reader's words for it, stripped of a
    /// prefix that says which file. Shown on the dialog's own status screen when nothing
    /// can be imported; when the screen is the import result it rides beneath the count, where a
    /// count alongside a problem with what was not imported would otherwise look like success.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMessage), nameof(HasTrailingMessage))]
    internal partial string Message { get; private set; } = string.Empty;

    internal bool HasMessage => Message.Length > 0;

    /// <summary>
    /// On the Unreadable screen the message is the main content, so it is not also shown as a
    /// trailing line.
    /// </summary>
    internal bool HasTrailingMessage => HasMessage && !IsUnreadable;

    /// <summary>
    /// Uses Landing rather than the row count, so skipped rows are left out: a plan with 4 landing
    /// rows reads "Import 4 items".
    /// </summary>
    internal string ConfirmText => "Import " + Items(Plan?.Landing ?? 0);

    /// <summary>
    /// Needs a plan with no refusal, at least one landing row, and an unlocked session.
    /// </summary>
    internal bool CanConfirm => IsPreviewing && Plan is { Refusal: null, Landing: > 0 } && _session.IsUnlocked;

    internal RelayCommand CancelCommand { get; }

    /// <summary>How many were imported, once the import succeeds; the screen that says so is this one.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ImportedText))]
    internal partial int Imported { get; private set; }

    internal string ImportedText => "Imported " + Items(Imported) + " into " + Show(_into);

    internal ExportSource? Source => _source;

    /// <summary>
    /// Set as the last step of Lay, so its dependants are notified only after Rows and NotImported
    /// are refilled.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HeldCount), nameof(NotImportedLabel), nameof(HasNotImported), nameof(ConfirmText), nameof(CanConfirm))]
    [NotifyPropertyChangedFor(nameof(HasHeld), nameof(Summary))]
    [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
    private partial ExportPlan? Plan { get; set; }

    /// <summary>The choices, joined the reader's way: "a, b or c".</summary>
    internal static string Either(IReadOnlyList<string> names)
    {
        ArgumentNullException.ThrowIfNull(names);

        // For example, ["A", "B", "C"] gives "A, B or C" and ["A"] gives "A". An empty list gives
        // an empty string through Concat.
        return names.Count > 1
            ? string.Join(", ", names.Take(names.Count - 1)) + " or " + names[^1]
            : string.Concat(names);
    }

    /// <summary>Reads the file once; a later call gets the same read.</summary>
    /// <remarks>
    /// A second caller must not read the file twice, which would re-ask for a vault key the first
    /// read had already answered.
    /// </remarks>
    internal Task ReadAsync() => _reading ??= ReadOnceAsync();

    /// <summary>Closes the dialog and lets go of the source it read.</summary>
    public void Dispose()
    {
        // Makes repeated calls harmless, so a lock arriving after Cancel does not raise Closed a
        // second time.
        if (State == ExportDialogState.Closed)
            return;

        // Captured first, because IsImported reads State, which the next line replaces.
        bool imported = IsImported;

        // Set before anything is released. A read that finishes later then fails the IsReading
        // checks and discards its result.
        State = ExportDialogState.Closed;
        _session.Locked -= OnLocked;
        _source?.Dispose();
        _source = null;
        Plan = null;
        Rows.Clear();
        NotImported.Clear();

        // The announcement is skipped when the close came from a lock.
        if (imported && _session.IsUnlocked)
            _announce("Imported " + Items(Imported) + " from " + FileName);

        Closed?.Invoke(this, EventArgs.Empty);
    }

    private async Task ReadOnceAsync()
    {
        ExportSource? source;

        try
        {
            // Opening runs off the UI thread. ConfigureAwait(true) brings the continuation back to
            // the captured context, where the properties and collections are touched. Only
            // VaultException is caught here; any other exception faults the cached read task.
            source = await Task.Run(() => ExportImport.Open(_path, _readers)).ConfigureAwait(true);
        }
        catch (VaultException readError)
        {
            // What a protected file's own key said (wrong again, or impossible): the only place
            // left to say so, since the chooser that would have is already closed.
            Refuse(Why(readError.Message));
            return;
        }

        // This check also covers a Dispose that happened during the read, since Closed is not
        // Reading.
        if (!IsReading || !_session.IsUnlocked)
        {
            // A lock while the reader worked must not have them outlive whatever is wiped on lock.
            source?.Dispose();
            return;
        }

        // A null source means none of the readers recognised the file.
        if (source is null)
        {
            Refuse("This file is not an export qualelia reads: "
                + Either([.. _readers.Select(reader => reader.Format)])
                + ". Choose another file.");
            return;
        }

        // Format and ItemCount are filled before State turns to Previewing, so the card never
        // shows the preview with empty details.
        _source = source;
        Format = Show(source.Format);
        ItemCount = source.Items.Count;
        State = ExportDialogState.Previewing;
        // Null lets the plan choose the default destination. Lay then stores whatever it chose in
        // _into.
        Lay(null);
    }

    private void Refuse(string why)
    {
        // A refusal only lands during Reading, so it cannot revive a dialog that has already
        // closed.
        if (!IsReading)
            return;

        Message = why;
        State = ExportDialogState.Unreadable;
    }

    /// <summary>Lays out where everything would go and what would not be imported, there or at all.</summary>
    private void Lay(string? into)
    {
        ExportSource? source = _source;

        // With no source, or once the vault is locked, the previous layout is left as it is.
        if (source is null || _session.Unlocked is not { } vault)
            return;

        ExportPlan plan = source.Plan(vault, into);

        // A second pass: the first plan finds the collisions, then it is planned again with a Skip
        // decision for each colliding index. It reuses plan.Into so both passes resolve to the
        // same destination.
        if (SkipHeld)
            plan = source.Plan(vault, plan.Into, plan.Rows.Where(row => row.Collision != ExportCollision.None).ToDictionary(row => row.Index, _ => CollisionDecision.Skip));

        // Written to the field directly rather than through the setter, which would call Lay
        // again.
        _into = plan.Into;
        OnPropertyChanged(nameof(Into));

        Rows.Clear();
        NotImported.Clear();

        foreach (ExportRow row in plan.Rows)
        {
            string note = row.Note is { } reason ? Prose(reason) : string.Empty;

            // A row with nothing to land on is shown as "skipped" and flagged, and its note
            // becomes the reason.
            Rows.Add(new ExportPreviewRow(Show(row.Item), row.Lands is { } lands ? Shown(lands) : "skipped", row.Lands is null, note));
            if (row.Lands is null)
                NotImported.Add(new ExportLossRow(Show(row.Item), "skipped: " + note));
        }

        // A loss with a negative Index belongs to no single item, so its name column stays empty.
        foreach (ExportLoss loss in plan.Losses)
            NotImported.Add(new ExportLossRow(loss.Index < 0 ? string.Empty : Show(loss.Item), Prose(loss.Part) + ": " + Prose(loss.Reason)));

        // Clears any earlier message when the new plan has no refusal.
        Message = plan.Refusal is { } refusal
            ? "Nothing can be imported: " + Prose(refusal) + ". Choose another file."
            : string.Empty;
        Plan = plan;
    }

    /// <summary>
    /// Writes what was read through the session's single write path: the one
    /// serialisation point, held across the open, the write and the close.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanConfirm))]
    private void Confirm()
    {
        // Checked again because the command can run without its CanExecute having been checked
        // first. It also captures the source and plan as locals for the write.
        if (!CanConfirm || _source is not { } source || Plan is not { } plan)
            return;

        // The session supplies the vault and a save callback. Commit applies this exact plan
        // through them.
        WriteResult<ImportResult> result = _session.WriteWhole((vault, save) => source.Commit(vault, plan, save));

        switch (result.Outcome)
        {
            case WriteOutcome.Locked:
                // The lock has closed this dialog already.
                return;
            case WriteOutcome.Saved:
                // The import is on disk, so the source goes now. The rows stay here until the
                // dialog closes: its screen names what landed.
                _source = null;
                // Disposed after _source is cleared, so nothing else can reach the released
                // source.
                source.Dispose();
                Imported = result.Value!.Entries;
                Message = string.Empty;
                State = ExportDialogState.Imported;
                break;
            // State stays Previewing, so once the message is read the user can confirm again.
            case WriteOutcome.ChangedOnDisk:
                Message = result.Problem("import again") + " Nothing was imported.";
                break;
            default:
                // What went wrong after the preview named where things would go: said again here,
                // with what was not imported, because the plan that said it is what just failed.
                string reason = Prose(result.Reason ?? string.Empty);
                Lay(_into);
                // Avoids repeating "Nothing was imported" when the reason already starts with it.
                Message = reason.StartsWith("Nothing was imported", StringComparison.Ordinal)
                    ? reason
                    : reason + " Nothing was imported. Correct that, then choose the file again.";
                break;
        }
    }

    /// <summary>The reader speaks of the file by its name; a dialog that already names it needs less of that.</summary>
    private string Why(string error)
    {
        // For example, for "a.csv" the error "a.csv is damaged" becomes "This file is damaged." A
        // period is added when the text lacks one.
        string prefix = Path.GetFileName(_path) + " ";
        string why = error.StartsWith(prefix, StringComparison.Ordinal) ? "This file " + error[prefix.Length..] : error;

        why = Prose(why);

        return why.EndsWith('.') ? why : why + ".";
    }

    /// <summary>
    /// Without a post action, Dispose runs on whichever thread raised the event.
    /// </summary>
    private void OnLocked(object? sender, VaultLockReason reason)
    {
        // Another window's thread may be the one the lock arrives on; close on this one.
        if (_post is not null)
            _post(Dispose);
        else
            Dispose();
    }

    /// <summary>A name from the file, made safe to show; the KeePass import shows its names so too.</summary>
    internal static string Show(string name) => EntryNameSanitizer.SanitizePath(name, 16, EntryNameSanitizer.MaximumLength).Text;

    /// <summary>
    /// For example, the group "Work" with the title "Mail" shows as "Work/Mail", and an empty group
    /// path shows the title alone.
    /// </summary>
    private static string Shown(EntryName name)
        => Show(name.GroupPath.Length == 0 ? name.Title : name.GroupPath + "/" + name.Title);

    /// <summary>The reader's own words, made safe to show.</summary>
    private static string Prose(string text) => DisplayTextSanitizer.Sanitize(text, DisplayTextSanitizer.MaximumLength).Text;

    /// <summary>
    /// 1 gives "1 item" and 0 gives "0 items". Invariant formatting keeps the number's form the
    /// same in every culture.
    /// </summary>
    internal static string Items(int count) => count == 1 ? "1 item" : FormattableString.Invariant($"{count} items");
}
