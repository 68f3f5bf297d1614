/*
 * Backs the attachments panel for one vault item, turning the unlocked session's attachment list
 * into rows whose commands call back into this view model. Add, replace and save each go through
 * PickAsync, which allows one dialog at a time and clears any prompt, note or reported message
 * first. Adds and replaces stream the chosen file into a session write, and Finish turns the
 * result into a reported problem or a note, always reloading the list. Removal takes two steps:
 * BeginRemove sets Removing, then ConfirmRemove writes. After Dispose, reads, picks and drops do
 * nothing.
 */
using System.Buffers;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Session;
using Qualelia.Core;
using Qualelia.Core.Ownership;

namespace Qualelia.App.ViewModels;

/// The files attached to one item: listing, adding, replacing, saving and removing them.
/// A save is the one flow here that ends outside the vault; the file it writes is the
/// user's plaintext, and locking forgets nothing at that path.
internal sealed partial class EntryAttachmentsViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Shared ending for messages shown when the vault call sets its kept flag to false; Attach and
    /// ConfirmRemove build their loss messages from it.
    /// </summary>
    private const string _notKept = "the item as it was is larger than this vault's " +
        "history size limit, so history doesn't keep it.";

    private readonly AppVaultSession _session;
    private readonly EntryName _item;
    private readonly IVaultFilePicker? _picker;
    private readonly Action<string?> _report;
    private readonly Action _changed;
    /// <summary>
    /// True while a picker dialog is open; PickAsync and AddDropped refuse to start while it is
    /// set, so a second dialog or a drop can't run in the middle of one.
    /// </summary>
    private bool _picking;
    /// <summary>
    /// Set only by Dispose and never cleared; Read, PickAsync and AddDropped check it so results
    /// arriving after disposal go nowhere.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Replaced as a whole by Read, so each reload raises one change for Rows and HasRows.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasRows))]
    internal partial IReadOnlyList<EntryAttachmentRow> Rows { get; private set; }
        = Array.Empty<EntryAttachmentRow>();

    internal bool HasRows => Rows.Count > 0;

    internal bool CanPick => _picker is not null;

    /// The file waiting on its own confirmation, null when nothing awaits one.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsRemoving), nameof(RemovePrompt))]
    [NotifyCanExecuteChangedFor(nameof(ConfirmRemoveCommand), nameof(CancelRemoveCommand))]
    internal partial EntryAttachmentRow? Removing { get; private set; }

    internal bool IsRemoving => Removing is not null;

    internal string RemovePrompt => "Remove " + Removing?.DisplayName + " from this item? History " +
        "keeps it unless the item is larger than this vault's history size limit.";

    internal RelayCommand CancelRemoveCommand { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNote))]
    internal partial string? Note { get; private set; }

    internal bool HasNote => Note is not null;

    internal EntryAttachmentsViewModel(AppVaultSession session, EntryName item, IVaultFilePicker? picker,
        Action<string?> report, Action changed)
    {
        ArgumentNullException.ThrowIfNull(session);
        ArgumentNullException.ThrowIfNull(item);
        ArgumentNullException.ThrowIfNull(report);
        ArgumentNullException.ThrowIfNull(changed);
        _session = session;
        _item = item;
        _picker = picker;
        _report = report;
        _changed = changed;
        // Cancelling only clears Removing; the attribute on Removing refreshes this command's
        // CanExecute.
        CancelRemoveCommand = new RelayCommand(() => Removing = null, () => IsRemoving);
        // Fills the list at construction; if the vault is locked it stays empty until a later
        // Read.
        Read();
    }

    /// Reload the item's files from the unlocked vault.
    internal void Read()
    {
        // Disposed or locked: the current rows stay as they are.
        if (_disposed || _session.Unlocked is not { } vault)
            return;
        try
        {
            var rows = new List<EntryAttachmentRow>();
            // A null list from the vault is treated as an item with no files.
            rows.AddRange((vault.Attachments(_item) ?? Array.Empty<EntryAttachment>())
                .Select(attachment => new EntryAttachmentRow(this, attachment)));
            Rows = new ReadOnlyCollection<EntryAttachmentRow>(rows);
        }
        catch (VaultException problem)
        {
            _report(problem.Message);
            return;
        }
        // Only reached after a successful reload. A pending confirmation whose file is gone (by
        // ordinal name) is dropped, so the prompt never offers to remove a missing file.
        var removing = Removing;
        if (removing is not null &&
            !Rows.Any(row => string.Equals(row.Name, removing.Name, StringComparison.Ordinal)))
            Removing = null;
    }

    /// Ask about one file before it leaves the item. The confirmation is shown inline.
    internal void BeginRemove(EntryAttachmentRow row)
    {
        ArgumentNullException.ThrowIfNull(row);
        // Clears the note and the reported message so only the inline prompt is shown.
        Note = null;
        Removing = row;
        _report(null);
    }

    internal async Task ReplaceAsync(EntryAttachmentRow row)
    {
        ArgumentNullException.ThrowIfNull(row);
        // The picked file's own name is ignored; the attachment keeps row.Name.
        var path = await PickAsync(picker => picker.PickAttachmentAsync()).ConfigureAwait(true);
        if (path is not null)
            Attach(path, row.Name, replacing: true);
    }

    /// Save a copy outside the vault; the message names the path the file went to.
    internal async Task SaveAsync(EntryAttachmentRow row)
    {
        ArgumentNullException.ThrowIfNull(row);
        var path = await PickAsync(picker => picker.PickAttachmentDestinationAsync(row.SuggestedFileName))
            .ConfigureAwait(true);
        if (path is null)
            return;

        // Checked after the dialog closes, since the vault may have locked while it was open.
        if (_session.Unlocked is not { } live)
        {
            _report("The vault is locked. Unlock it, then try again.");
            return;
        }
        // The absolute path is what gets written to and what the note shows.
        var destination = Path.GetFullPath(path);
        string? problemText = null;
        AttachmentSaveOutcome outcome;
        try
        {
            outcome = live.SaveAttachment(_item, row.Name, destination, out problemText);
        }
        catch (VaultException problem)
        {
            _report(problem.Message);
            return;
        }
        catch (ObjectDisposedException)
        {
            // Locked while this save waited its turn: the vault is gone, not the folder.
            _report("The vault is locked. Unlock it, then try again.");
            return;
        }

        switch (outcome)
        {
            case AttachmentSaveOutcome.Saved:
                // Only the wording depends on the platform; nothing here sets the file's
                // permissions.
                var could = OperatingSystem.IsWindows()
                    ? "it has its folder's permissions"
                    : "only you can read it";
                Note = $"Saved {row.DisplayName} to {Shown(destination)}. The file isn't encrypted, " +
                    $"and {could}. Delete it when you're done: qualelia can't take it back.";
                break;
            case AttachmentSaveOutcome.PathAlreadyExists:
                _report("There's already a file there, and qualelia won't replace it. " +
                    "Save again and choose a name that isn't taken.");
                break;
            case AttachmentSaveOutcome.NotFound:
                _report(row.DisplayName + " is no longer on this item. Check the list, then try again.");
                // Reloads so the stale row leaves the list.
                Read();
                break;
            default:
                // The folder's doing, and what it said is what to act on; the item isn't.
                _report("qualelia couldn't save " + row.DisplayName + " there: " +
                    Shown(problemText!) + " Choose another folder.");
                break;
        }
    }

    private void Attach(string path, string attachment, bool replacing)
    {
        // Starts true so no loss note appears unless the vault call reports false.
        var kept = true;
        WriteResult<bool> write;
        try
        {
            // The stream stays open until the try block ends, so it outlives the synchronous Write
            // that reads from it.
            using var content = File.OpenRead(path);
            write = _session.Write(vault =>
                replacing
                    ? vault.ReplaceAttachment(_item, attachment, content, out kept)
                    : vault.AddAttachment(_item, attachment, content, out kept),
                attached => attached);
        }
        catch (Exception reason) when (reason is IOException or UnauthorizedAccessException)
        {
            _report("qualelia couldn't read " + Shown(Path.GetFileName(path)) +
                ". Check that it's still there and that you can open it, then choose it again.");
            return;
        }
        // The name in the messages is capped at 128 characters by the sanitizer.
        var name = EntryNameSanitizer.Sanitize(attachment, EntryNameSanitizer.MaximumLength).Text;
        Finish(write,
            replacing
                ? name + " is no longer on this item. Add it again."
                : "This item is no longer in this vault. Choose another.",
            replacing
                ? name + " is replaced, and what it held is gone: " + _notKept
                : name + " is attached, but " + _notKept,
            kept);
    }

    /// Removal happens only after the person has named the file being taken off the item.
    [RelayCommand(CanExecute = nameof(IsRemoving))]
    private void ConfirmRemove()
    {
        // The command can fire after Removing was cleared, so a null check comes first.
        if (Removing is not { } row)
            return;
        var kept = true;
        var write = _session.Write(vault => vault.RemoveAttachment(_item, row.Name, out kept),
            removed => removed);
        Finish(write,
            row.DisplayName + " is no longer on this item.",
            row.DisplayName + " is removed for good: " + _notKept,
            kept);
    }

    private void Finish(WriteResult<bool> write, string unchanged, string lost, bool kept)
    {
        // NothingToSave gets the caller's own message; other outcomes use whatever write.Problem
        // returns, with null meaning success. Read runs before either path, so the list always
        // matches the vault.
        var problem = write.Outcome == WriteOutcome.NothingToSave
            ? unchanged : write.Problem("make your change again");
        Read();
        if (problem is not null)
        {
            _report(problem);
            return;
        }
        // On success the owner is told, any old message is cleared, and the note shows the loss
        // text only when kept came back false.
        _changed();
        _report(null);
        Note = kept ? null : lost;
    }

    /// <summary>
    /// Caps displayed text at 512 characters and runs it through the display sanitizer.
    /// </summary>
    private static string Shown(string text) => DisplayTextSanitizer.Sanitize(text, DisplayTextSanitizer.MaximumLength).Text;

    [RelayCommand(CanExecute = nameof(CanPick))]
    private async Task AddAsync()
    {
        var path = await PickAsync(picker => picker.PickAttachmentAsync()).ConfigureAwait(true);
        if (path is not null)
            Attach(path, Path.GetFileName(path), replacing: false);
    }

    /// Why a file dropped on the editor would be refused, by name: the five MiB cap, the
    /// name rules, and a name already taken on this item. Null when nothing refuses it.
    internal string? RefusalOfDropped(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        var name = Path.GetFileName(path);
        // The cap is EntryAttachment.MaximumSize, 5,242,880 bytes: a file of exactly that size passes, and
        // one byte more is refused.
        if (HandedFile.LengthOf(path) is > EntryAttachment.MaximumSize)
            return Shown(name) + " is larger than 5 MiB, the most qualelia attaches.";
        if (!VaultNameRules.IsValidAttachmentName(name, out var why))
            return "qualelia won't attach " + Shown(name) + ": " + why + ".";
        // Ordinal match against Rows, so it is only as current as the last Read.
        if (Rows.Any(row => row.Name == name))
            return "This item already has an attachment called " + Shown(name) + ". Replace it instead.";
        return null;
    }

    internal void AddDropped(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        // A drag that predates a lock or a dialog must not write into the next item.
        if (_disposed || _picking)
            return;
        // Clears the note, a pending removal and any message, as PickAsync does before a dialog.
        Note = null;
        Removing = null;
        _report(null);
        Attach(path, Path.GetFileName(path), replacing: false);
    }

    private async Task<string?> PickAsync(Func<IVaultFilePicker, Task<string?>> ask)
    {
        // Null means nothing to do: disposed, a dialog already open, or no picker.
        if (_disposed || _picking || _picker is not { } picker)
            return null;
        _picking = true;
        Note = null;
        Removing = null;
        _report(null);
        try
        {
            var chosen = await ask(picker).ConfigureAwait(true);
            // If the panel was disposed while the dialog was open, the choice is discarded.
            return _disposed ? null : chosen;
        }
        finally
        {
            // In finally, so a failed or cancelled dialog can't leave _picking stuck at true.
            _picking = false;
        }
    }

    public void Dispose()
    {
        _disposed = true;
        // Empties the list and clears the prompt and note, so a bound view shows nothing after
        // disposal.
        Rows = Array.Empty<EntryAttachmentRow>();
        Removing = null;
        Note = null;
    }
}

/// A file name is rendered rather than settled here: a displayed string gets its own pass
/// before a control draws it.
internal sealed class EntryAttachmentRow
{
    /// <summary>
    /// Commands are bound to the owner: save and replace are enabled only when it has a picker,
    /// while remove is always enabled and only opens the confirmation.
    /// </summary>
    internal EntryAttachmentRow(EntryAttachmentsViewModel owner, EntryAttachment attachment)
    {
        ArgumentNullException.ThrowIfNull(owner);
        ArgumentNullException.ThrowIfNull(attachment);
        Name = attachment.Name;
        SizeText = attachment.SizeText;
        SaveCommand = new AsyncRelayCommand(() => owner.SaveAsync(this), () => owner.CanPick);
        ReplaceCommand = new AsyncRelayCommand(() => owner.ReplaceAsync(this), () => owner.CanPick);
        RemoveCommand = new RelayCommand(() => owner.BeginRemove(this));
    }

    internal string Name { get; }

    /// <summary>
    /// Recomputed on every access, and capped at 128 characters like the other displayed names.
    /// </summary>
    internal string DisplayName => EntryNameSanitizer.Sanitize(Name, EntryNameSanitizer.MaximumLength).Text;

    internal string SizeText { get; }

    /// The name as a file wears it: the display rules, then the file's own reserved
    /// characters. This is only a save destination's seed.
    internal string SuggestedFileName => SafeFileName(Name);

    internal string SaveLabel => "Save " + DisplayName;

    internal string ReplaceLabel => "Replace " + DisplayName;

    internal string RemoveLabel => "Remove " + DisplayName;

    internal AsyncRelayCommand SaveCommand { get; }

    internal AsyncRelayCommand ReplaceCommand { get; }

    internal RelayCommand RemoveCommand { get; }

    /// <summary>
    /// Characters swapped for an underscore in a suggested file name: double quote, asterisk,
    /// colon, angle brackets, question mark, pipe, backslash and forward slash.
    /// </summary>
    private static readonly SearchValues<char> _notInFileName =
        SearchValues.Create("\"*:<>?|\\/");

    internal static string SafeFileName(string name)
    {
        // "name" comes out of the database: untrusted text. Sanitize caps it before it
        // copies; the copy below is then at most that length.
        var rendered = EntryNameSanitizer.Sanitize(name, EntryNameSanitizer.MaximumLength).Text;
        // Copies the rendered name one character at a time at the same length, replacing reserved
        // ones, then trims trailing spaces and dots. If the rendered name is "a:b/c." the result
        // is "a_b_c".
        var safe = string.Create(rendered.Length, rendered,
            static (span, text) =>
            {
                for (var i = 0; i < text.Length; i++)
                    span[i] = _notInFileName.Contains(text[i]) ? '_' : text[i];
            })
            .TrimEnd(' ', '.');
        // A name trimmed to nothing, such as "...", falls back to "attachment".
        return safe.Length > 0 ? safe : "attachment";
    }
}
