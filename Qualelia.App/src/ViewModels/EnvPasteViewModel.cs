/*
 * Drives the editor that adds secret variables to one project's current stage, either one name and
 * value at a time or as a pasted .env text. Typed input goes through SaveNew, which writes at once
 * when the plan is a single new key held by no other project, and shows a preview otherwise.
 * Pasted text goes through Plan, which always shows a preview. A preview holds the secret it was
 * built from in _pendingVariable or _pendingText, along with the planned rows. Confirm and Write
 * plan again inside the session's write callback and stop unless the new plan equals what was
 * shown. Cancel is the one place that disposes held secrets and clears the preview, so every path
 * that starts, replaces or ends a preview calls it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Qualelia.App.Clipboard;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>Adds variables to one project's stage, typed one at a time or pasted as a .env, with a preview before anything is written.</summary>
internal sealed partial class EnvPasteViewModel : ObservableObject, IDisposable
{
    private readonly AppVaultSession _session;
    private readonly ClipboardCountdown _clipboard;
    private readonly string _project;
    /// <summary>
    /// Called at every plan and write rather than read once, so the stage may differ between
    /// preview and save. Confirm and Write call it once and use that value for both the fresh plan
    /// and the messages.
    /// </summary>
    private readonly Func<string> _stage;
    /// <summary>
    /// Shows a problem message; it is passed null to clear the message after a successful plan or
    /// write.
    /// </summary>
    private readonly Action<string> _report;
    private readonly Action<string, ToastTone> _announce;
    /// <summary>
    /// Called after a save and also after a write was stopped, so the caller can refresh either
    /// way.
    /// </summary>
    private readonly Action _saved;

    /// <summary>
    /// Owns the pasted text behind the current preview so Confirm can plan again from the same
    /// input; Cancel disposes it.
    /// </summary>
    private SecretBuffer? _pendingText;
    /// <summary>
    /// Owns the typed key and value behind a one-variable preview. At most one of this and
    /// _pendingText is set, because SaveNew and Plan both call Cancel before storing theirs.
    /// </summary>
    private (string Key, SecretBuffer Value)? _pendingVariable;
    private bool _disposed;

    /// <summary>
    /// The setter normalizes typed text through EnvNameTyping. SetNameAsIs skips that step and is
    /// used where a key must stay exactly as given, such as BeginSet and clearing.
    /// </summary>
    internal string NewName { get => _newName; set => SetNameAsIs(EnvNameTyping.Normalize(value ?? string.Empty)); }
    internal SecretField NewValue { get; }
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasNewProblem))]
    internal partial string? NewProblem { get; private set; }
    internal bool HasNewProblem => NewProblem != null;
    /// <summary>True while the name or the value field holds anything.</summary>
    internal bool HasDraft => !_disposed && (NewName.Length > 0 || NewValue.HasValue);
    /// <summary>Asks for the name field to be focused.</summary>
    internal void AskForFocus() => FocusRequests++;

    /// <summary>Drops the draft and any preview, without touching anything already saved.</summary>
    internal void Forget()
    {
        // Dispose calls Forget before it sets _disposed, so the draft is still cleared during
        // disposal.
        if (_disposed)
        {
            return;
        }
        Cancel();
        NewValue.Clear();
        SetNameAsIs(string.Empty);
        Note = string.Empty;
        NewProblem = null;
        DraftChanged();
    }

    internal bool CanSaveNew
    {
        get
        {
            // Only the name is checked here; an empty value passes, and the vault contents are
            // checked later by the plan.
            return !_disposed && NewName.Length > 0 && EnvConvention.IsValidKey(NewName, out _);
        }
    }

    internal RelayCommand SaveNewCommand { get; }
    internal RelayCommand CancelNewCommand { get; }
    /// <summary>Raised each time the name field should take focus.</summary>
    [ObservableProperty] internal partial int FocusRequests { get; private set; }
    [ObservableProperty] internal partial int ValueFocusRequests { get; private set; }
    internal RelayCommand FocusCommand { get; }
    internal AsyncRelayCommand PasteIntoNameCommand { get; }
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasNote))]
    internal partial string Note { get; private set; } = string.Empty;
    internal bool HasNote => Note.Length > 0;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(CancelCommand))]
    internal partial bool IsPreviewing { get; private set; }
    [ObservableProperty] internal partial IReadOnlyList<EnvPastePreviewRow> Rows { get; private set; } = System.Array.Empty<EnvPastePreviewRow>();
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasNotes))]
    internal partial string Notes { get; private set; } = string.Empty;
    internal bool HasNotes => Notes.Length > 0;
    [ObservableProperty] internal partial string SaveLabel { get; private set; } = string.Empty;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
    internal partial bool CanSave { get; private set; }
    internal RelayCommand ConfirmCommand { get; }
    internal RelayCommand CancelCommand { get; }
    internal AsyncRelayCommand PasteCommand { get; }

    private IReadOnlyList<EnvPasteRow> _shownRows = System.Array.Empty<EnvPasteRow>();
    private IReadOnlyList<EnvKeyWrite> _shownKeys = System.Array.Empty<EnvKeyWrite>();

    /// <summary>No secret text is held any more.</summary>
    internal bool IsZeroed => _disposed || (NewValue.IsZeroed && _pendingText == null && _pendingVariable == null);

    private string _newName = string.Empty;

    internal EnvPasteViewModel(
        AppVaultSession session,
        ClipboardCountdown clipboard,
        string project,
        Func<string> stage,
        Action<string> report,
        Action<string, ToastTone> announce,
        Action saved)
    {
        _session = session;
        _clipboard = clipboard;
        _project = project;
        _stage = stage;
        _report = report;
        _announce = announce;
        _saved = saved;
        NewValue = new SecretField(clipboard);
        // HasDraft and CanSaveNew are computed rather than observable, so each value-field change
        // re-raises them through DraftChanged.
        NewValue.PropertyChanged += (_, _) => DraftChanged();
        SaveNewCommand = new RelayCommand(SaveNew, () => CanSaveNew);
        CancelNewCommand = new RelayCommand(Forget, () => HasDraft);
        ConfirmCommand = new RelayCommand(Confirm, () => CanSave);
        CancelCommand = new RelayCommand(Cancel, () => IsPreviewing);
        PasteCommand = new AsyncRelayCommand(PasteDotEnvAsync);
        PasteIntoNameCommand = new AsyncRelayCommand(PasteIntoNameAsync);
        FocusCommand = new RelayCommand(AskForFocus);
    }

    /// <summary>Names the unsaved work in the editor, for confirming a discard, or null when there is none.</summary>
    internal Func<string?> Draft => () => (HasDraft || IsPreviewing) ? "this new variable" : null;

    /// <summary>
    /// Starts setting the given key: any preview and value are dropped, the name field holds the key
    /// and the value field is asked for focus.
    /// </summary>
    internal void BeginSet(string key)
    {
        ArgumentNullException.ThrowIfNull(key);
        Cancel();
        NewValue.Clear();
        Note = string.Empty;
        SetNameAsIs(key);
        ValueFocusRequests++;
    }

    private void SetNameAsIs(string key)
    {
        // SetProperty returns false for an equal value, so setting an already empty name neither
        // clears NewProblem nor raises notifications.
        if (SetProperty(ref _newName, key, nameof(NewName)))
        {
            NewProblem = null;
            DraftChanged();
        }
    }

    /// <summary>
    /// Saves the typed variable straight away when it is a single new key held by no other project;
    /// otherwise shows it for confirmation first.
    /// </summary>
    private void SaveNew()
    {
        // Needs both a valid name and an unlocked vault; with a locked vault the command does
        // nothing.
        var vault = CanSaveNew ? _session.Unlocked : null;
        if (vault is null)
        {
            return;
        }
        var key = NewName;
        // Copies the composed value into a buffer owned here, so it outlives clearing the field.
        // The buffer is disposed on refusal or after a direct write, or else handed to
        // _pendingVariable.
        var value = new SecretBuffer();
        value.Append(NewValue.Compose().AsSpan());
        var plan = PlanVariable(new EnvStore(vault), key, value);
        if (plan.Refusal is { } refusal)
        {
            value.Dispose();
            // The refusal is sanitized and capped at 1024 characters, then given exactly one final
            // period: "Taken.." becomes "Taken." and "Taken" becomes "Taken.".
            NewProblem = EntryNameSanitizer.SanitizeProse(refusal, 1024).Text.TrimEnd('.') + ".";
            return;
        }
        // Matches exactly one key write that creates the key and whose AlsoIn list is empty. An
        // update, several writes, or a key also held elsewhere goes to the preview instead.
        if (plan.Keys is [{ Change: EnvWriteChange.New, AlsoIn: [] }])
        {
            if (Write(key, value, plan.Keys))
            {
                // The draft is cleared only when the write succeeds, so a failed save leaves name
                // and value in place for another try.
                NewValue.Clear();
                SetNameAsIs(string.Empty);
                AskForFocus();
            }
            value.Dispose();
            return;
        }
        // Disposes any earlier preview's secret before the new one is stored.
        Cancel();
        _pendingVariable = (key, value);
        _shownKeys = plan.Keys;
        var changed = new List<EnvPastePreviewRow>();
        changed.AddRange(plan.Keys.Select(write => EnvPastePreviewRow.Of(write, _project)));
        Rows = changed;
        Notes = string.Empty;
        SaveLabel = UseText.SaveCounts(plan.Created.Count, plan.Updated.Count);
        CanSave = plan.WritesAnything;
        IsPreviewing = true;
        // The typed value is cleared only after its copy is held by the preview.
        NewValue.Clear();
        SetNameAsIs(string.Empty);
        _report(null);
    }

    /// <summary>Plans saving this one variable into the project's current stage.</summary>
    private EnvWritePlan PlanVariable(EnvStore store, string key, SecretBuffer value) =>
        store.PlanAtHome(_project, _stage(),
            [new EnvVariable(key, new string(value.Value))]);

    /// <summary>
    /// Pastes into the name field: text with '=' or a line break is read as a .env, a variable name
    /// fills the name, and anything else goes into the value.
    /// </summary>
    private async System.Threading.Tasks.Task PasteIntoNameAsync()
    {
        if (_disposed)
        {
            return;
        }
        var text = new SecretBuffer();
        var outcome = await _clipboard.TryPasteLinesIntoAsync(text);
        // The clipboard read is awaited, so the view model may have been disposed meanwhile. In
        // that case no note is shown, and the buffer is disposed either way.
        if (_disposed || outcome != PasteOutcome.Pasted)
        {
            Note = _disposed ? string.Empty : SecretField.NoteFor(outcome);
            text.Dispose();
            return;
        }
        var name = text.Value.Trim();
        // Any '=' or newline hands the text to Plan, which takes ownership, so it is not disposed
        // on this path.
        if (name.IndexOfAny('=', '\n') >= 0)
        {
            Note = string.Empty;
            Plan(text);
            return;
        }
        if (EnvConvention.IsEnvNamedField(new string(name)))
        {
            NewName = new string(name);
            Note = string.Empty;
            text.Dispose();
            return;
        }
        // Other text is discarded here, and the value field runs its own paste from the clipboard.
        text.Dispose();
        await NewValue.Paste();
        Note = NewValue.Note.Length > 0 ? NewValue.Note : Strings.PastedIntoValue;
        ValueFocusRequests++;
    }

    /// <summary>A project's <c>.env</c>, pasted in: planned into rows that can be shown and confirmed.</summary>
    private async System.Threading.Tasks.Task PasteDotEnvAsync()
    {
        if (_disposed)
        {
            return;
        }
        var text = new SecretBuffer();
        var outcome = await _clipboard.TryPasteLinesIntoAsync(text);
        if (_disposed || outcome != PasteOutcome.Pasted)
        {
            Note = _disposed ? string.Empty : SecretField.NoteFor(outcome);
            text.Dispose();
            return;
        }
        Note = string.Empty;
        Plan(text);
    }

    /// <summary>Plans what to do with this text; takes ownership of it.</summary>
    private void Plan(SecretBuffer text)
    {
        Cancel();
        // Cancel has already run, so a locked vault still ends any earlier preview.
        var unlocked = _session.Unlocked;
        if (unlocked is null)
        {
            text.Dispose();
            _report("The vault is locked. Unlock it, then try again.");
            return;
        }
        var plan = EnvImport.PlanText(new EnvStore(unlocked), _project, _stage(), text.Value);
        _pendingText = text;
        _shownRows = plan.Rows;
        var changed = new List<EnvPastePreviewRow>();
        changed.AddRange(plan.Rows.Select(row => EnvPastePreviewRow.Of(row, _project)));
        Rows = changed;
        var refusal = plan.Refusal is { } r
            ? EntryNameSanitizer.SanitizeProse(r, 1024).Text.TrimEnd('.') + "."
            : string.Empty;
        // Puts the refusal sentence before the expansion notes, joined by one space, and skips
        // empty parts.
        Notes = string.Join(" ", new[] { refusal, NotesOf(plan.Notes) }.Where(note => note.Length > 0));
        SaveLabel = UseText.SaveCounts(
            plan.Rows.Count(row => row.Change == EnvPasteChange.New),
            plan.Rows.Count(row => row.Change == EnvPasteChange.Replaces));
        // The preview is shown even when nothing would be written; in that case CanSave is false
        // and Confirm stays disabled.
        CanSave = plan.WritesAnything;
        IsPreviewing = true;
        _report(null);
    }

    private void Cancel()
    {
        _pendingText?.Dispose();
        _pendingText = null;
        _pendingVariable?.Value.Dispose();
        _pendingVariable = null;
        _shownRows = System.Array.Empty<EnvPasteRow>();
        _shownKeys = System.Array.Empty<EnvKeyWrite>();
        Rows = System.Array.Empty<EnvPastePreviewRow>();
        Notes = string.Empty;
        SaveLabel = string.Empty;
        CanSave = false;
        IsPreviewing = false;
    }

    private void Confirm()
    {
        // A one-variable preview is confirmed through Write with the shown keys. On success,
        // Cancel disposes the held value.
        if (_pendingVariable is { } pending)
        {
            if (Write(pending.Key, pending.Value, _shownKeys))
            {
                Cancel();
                AskForFocus();
            }
            return;
        }
        var text = _pendingText;
        if (text is null)
        {
            return;
        }
        // The stage and rows are captured before the write, so the callback compares against what
        // was shown even if the stage changes meanwhile.
        var stage = _stage();
        var shown = _shownRows;
        string? stopped = null;
        var write = _session.Write<bool>(vault => {
            // Planned again against the vault at the moment of writing, and refused unless it
            // produces exactly the rows that were shown.
            var store = new EnvStore(vault);
            var current = EnvImport.PlanText(store, _project, stage, text.Value);
            if (!current.Rows.SequenceEqual(shown))
            {
                stopped = Changed(stage);
                return false;
            }
            // A fresh plan that writes nothing returns false without setting stopped, and Wrote
            // decides how to report that.
            return current.WritesAnything && Applied(store, current.Write, ref stopped);
        }, changed => changed);
        // Stopped is checked first: a mismatch or an apply failure ends the preview with its own
        // message. Only otherwise does Wrote report a session-level problem.
        if (Stopped(stopped) || !Wrote(write))
        {
            return;
        }
        // Counted from the shown rows, which equal the fresh plan's rows because the sequence
        // check passed.
        var count = shown.Count(row => row.Change is EnvPasteChange.New or EnvPasteChange.Replaces);
        Cancel();
        _announce(UseText.Saved(
                count, EntryNameSanitizer.Sanitize(stage, EntryNameSanitizer.MaximumLength).Text), ToastTone.Success);
        _saved();
        AskForFocus();
    }

    /// <summary>
    /// Used both for an immediate save and for confirming a one-variable preview. The caller keeps
    /// ownership of value.
    /// </summary>
    private bool Write(string key, SecretBuffer value, IReadOnlyList<EnvKeyWrite> shown)
    {
        var stage = _stage();
        string? stopped = null;
        var write = _session.Write<bool>(vault => {
            var store = new EnvStore(vault);
            var plan = PlanVariable(store, key, value);
            // Also stops when the fresh plan now carries a refusal, even if its keys match.
            if (!plan.Keys.SequenceEqual(shown) || plan.Refusal is not null)
            {
                stopped = Changed(stage);
                return false;
            }
            return plan.WritesAnything && Applied(store, plan, ref stopped);
        }, changed => changed);
        if (Stopped(stopped) || !Wrote(write))
        {
            return false;
        }
        _announce(UseText.SavedVariable(
                EntryNameSanitizer.Sanitize(key, EntryNameSanitizer.MaximumLength).Text,
                EntryNameSanitizer.Sanitize(stage, EntryNameSanitizer.MaximumLength).Text), ToastTone.Success);
        _saved();
        return true;
    }

    /// <summary>
    /// For project "web" and stage "prod" the message begins "web/prod changed since this was
    /// shown".
    /// </summary>
    private string Changed(string stage) =>
        EntryNameSanitizer.Sanitize(_project, EntryNameSanitizer.MaximumLength).Text + "/"
        + EntryNameSanitizer.Sanitize(stage, EntryNameSanitizer.MaximumLength).Text
        + " changed since this was shown, so nothing was saved. Check the list, then try again.";

    private static bool Applied(EnvStore store, EnvWritePlan plan, ref string? stopped)
    {
        if (!store.TryApply(plan, out var problem))
        {
            // The apply problem becomes the stop message, sanitized and capped at 1024 characters,
            // and the write callback returns false.
            stopped = EntryNameSanitizer.SanitizeProse(problem, 1024).Text;
            return false;
        }
        return true;
    }

    // Ends the preview and reports why the write was stopped.
    private bool Stopped(string? stopped)
    {
        if (stopped is null)
        {
            return false;
        }
        Cancel();
        _report(stopped);
        // _saved is called even though nothing was written, so the caller reloads after a stop as
        // well.
        _saved();
        return true;
    }

    private bool Wrote(WriteResult<bool> write)
    {
        // A NothingToSave outcome counts as success even when it carries a problem text. Any other
        // problem is reported and makes the write fail.
        if (write.Problem("save it again") is { } problem
            && write.Outcome != WriteOutcome.NothingToSave)
        {
            _report(problem);
            return false;
        }
        _report(null);
        return true;
    }

    private void DraftChanged()
    {
        OnPropertyChanged(nameof(HasDraft));
        OnPropertyChanged(nameof(CanSaveNew));
        // The null-conditional calls allow this to run when the commands have not been assigned
        // yet.
        SaveNewCommand?.NotifyCanExecuteChanged();
        CancelNewCommand?.NotifyCanExecuteChanged();
    }

    internal static string NotesOf(IReadOnlyList<DotEnvNote> read)
    {
        // Keys are grouped by note kind into comma-separated lists. For example, notes of the
        // first kind for A and B produce one sentence that names "A, B".
        var commentRemoved = string.Join(", ", read
            .Where(note => note.Kind == DotEnvNoteKind.InlineCommentRemoved).Select(note => note.Key));
        var literal = string.Join(", ", read
            .Where(note => note.Kind == DotEnvNoteKind.LiteralInterpolation).Select(note => note.Key));
        var parts = new List<string>();
        if (commentRemoved.Length > 0)
        {
            parts.Add("A trailing ' #' comment was removed from " + commentRemoved
                + "; quote the value if the '#' was part of it.");
        }
        if (literal.Length > 0)
        {
            parts.Add("Values are stored exactly as written; ${...} is not expanded in " + literal + ".");
        }
        // The result is sanitized and capped at 2048 characters; with no notes it is empty.
        return DisplayTextSanitizer.Sanitize(string.Join(" ", parts), 2048).Text;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        Forget();
        // Set after Forget, so the cleanup still runs. From then on HasDraft and CanSaveNew read
        // false, and DraftChanged tells the view.
        _disposed = true;
        NewValue.Dispose();
        DraftChanged();
    }
}
