/*
 * Puts a quick-search popup in front of an EntriesViewModel that it owns. The search text goes to
 * that object, and whenever its Rows change they are wrapped again as QuickSearchRow values that
 * carry a vault title, but only while the trimmed search is non-empty. The selection stays in the
 * wrapped object, and Selected maps it back to the matching wrapped row. Each copy action asks the
 * wrapped object's Detail for a command and runs it. The window closes only if the clipboard's
 * landing count went up; otherwise Message says why. Dispose unhooks the change handler before it
 * disposes the wrapped object.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.App.Session;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>
/// One line in the quick search list — an entry's name and username, and the name of the
/// vault it is in.
/// </summary>
internal sealed record QuickSearchRow(EntryRow Row, string Vault)
{
    internal string Title => Row.DisplayName;

    internal string Username => Row.DisplayUsername;

    internal bool HasUsername => Username.Length > 0;

    /// <summary>The row as one spoken, one-line description.</summary>
    public override string ToString()
        => string.Join(", ", new[] { Title, Username, Vault }.Where(part => part.Length > 0));
}

/// <summary>
/// The quick search window's job: find an entry by what it is called, then do one thing to
/// it. The search text, the matches, and the chosen one are the <c>EntriesViewModel</c>'s,
/// and this view model owns that object's lifetime.
/// </summary>
internal sealed partial class QuickSearchViewModel : ObservableObject, IDisposable
{
    private readonly EntriesViewModel _entries;
    private readonly ClipboardCountdown _clipboard;

    /// <summary>The title of the vault an entry belongs to, for a second line to read.</summary>
    private readonly Func<AppVaultSession, string> _vaultTitle;

    private readonly Action _done;
    private readonly Action<EntryName, AppVaultSession> _open;

    /// <summary>The keys this window answers to, in the words anyone can read.</summary>
    public static string OpenTip
        => Resources.Strings.OpenInQualelia
           + ", " + (OperatingSystem.IsMacOS() ? "⌘↩" : "Ctrl+Enter");

    /// <summary>Copying the chosen entry's password is what Enter does here.</summary>
    public static string CopyTip
        => Resources.Strings.CopyPassword
           + ", " + (OperatingSystem.IsMacOS() ? "↩" : "Enter") + "; the clipboard clears itself";

    /// <summary>Every other key the window listens for.</summary>
    public static string OtherKeys
        => ShortcutText.ShiftChord("C") + " username · " + ShortcutText.Chord("T")
           + " one-time code · Esc closes";

    internal QuickSearchViewModel(EntriesViewModel entries, ClipboardCountdown clipboard,
        Func<AppVaultSession, string> vaultTitle, Action done,
        Action<EntryName, AppVaultSession> open)
    {
        ArgumentNullException.ThrowIfNull(entries);
        ArgumentNullException.ThrowIfNull(clipboard);
        ArgumentNullException.ThrowIfNull(vaultTitle);
        ArgumentNullException.ThrowIfNull(done);
        ArgumentNullException.ThrowIfNull(open);

        _entries = entries;
        _clipboard = clipboard;
        _vaultTitle = vaultTitle;
        _done = done;
        _open = open;
        // Through this handler the wrapped object holds a reference to this view model until
        // Dispose removes it.
        _entries.PropertyChanged += OnEntriesChanged;

        // Both answer only to an entry among the search's matches.
        CopyPasswordCommand = new AsyncRelayCommand(CopyPasswordAsync, () => Selected is not null);
        OpenInWindowCommand = new RelayCommand(OpenInWindow, () => Selected is not null);
    }

    internal AsyncRelayCommand CopyPasswordCommand { get; }

    internal RelayCommand OpenInWindowCommand { get; }

    /// <summary>The search text the window is filling.</summary>
    internal string Search
    {
        get => _entries.Search;
        set
        {
            // An ordinal match means setting the same text raises nothing, keeps Message, and
            // leaves the selection alone.
            if (string.Equals(value, _entries.Search, StringComparison.Ordinal))
            {
                return;
            }

            _entries.Search = value;
            Message = null;

            // The likeliest reason the search is being typed is to act on its first match, so
            // that is what the actions below act on.
            if (Asks && _entries.Rows is { Count: > 0 } rows)
            {
                // Asks trims the text, so a search of only spaces selects nothing. A real search
                // selects the first of whatever the wrapped Rows holds after the assignment.
                _entries.Selected = rows[0];
            }

            OnPropertyChanged(nameof(Search));
            OnPropertyChanged(nameof(ShowsHint));
            OnPropertyChanged(nameof(ShowsNoMatch));
            OnPropertyChanged(nameof(NoMatch));
        }
    }

    /// <summary>What the search has found, each line with the vault it belongs to.</summary>
    internal IReadOnlyList<QuickSearchRow> Rows { get; private set; } = [];

    internal bool HasRows => Rows.Count > 0;

    /// <summary>The row the actions below act on — the search's first match when the search was typed.</summary>
    internal QuickSearchRow? Selected
    {
        get
        {
            EntryRow? chosen = _entries.Selected;
            // Null when the chosen entry is not among the wrapped rows, for example while the
            // search is blank and Rows is empty. That also disables both commands.
            return chosen is null ? null : Rows.FirstOrDefault(row => row.Row == chosen);
        }
        set
        {
            // Null is ignored, so a list that clears its own selection does not clear the chosen
            // entry.
            if (value is not null)
            {
                _entries.Selected = value.Row;
            }
        }
    }

    /// <summary>
    /// What became of an action — an entry it couldn't read, a clipboard that wouldn't take
    /// the value — in words.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMessage))]
    internal partial string? Message { get; private set; }

    internal bool HasMessage => Message is not null;

    /// <summary>Moves the highlight up (-1) or down (+1).</summary>
    internal void MoveChoice(int by) => _entries.MoveChoice(by);

    internal Task CopyPasswordAsync() => CopyAsync(detail => detail.CopyPasswordCommand, "This item has no password to copy.");

    /// <summary>Copies the chosen entry's username, or says there isn't one.</summary>
    internal Task CopyUsernameAsync() => CopyAsync(detail => detail.CopyUsernameCommand, "This item has no username to copy.");

    /// <summary>Copies the chosen entry's one-time code; the window makes no code of its own.</summary>
    internal Task CopyOneTimeCodeAsync() => CopyAsync(detail => detail.Totp?.CopyCommand, "This item has no one-time code.");

    /// <summary>
    /// Opens the chosen entry in the main window.
    /// </summary>
    internal void OpenInWindow()
    {
        // Needs a chosen entry that has a Vault session. With a blank search this does nothing,
        // even if an entry is still chosen.
        if (!Asks || _entries.Selected is not { Vault: { } session } chosen)
        {
            return;
        }

        _open(chosen.Name, session);
    }

    /// <summary>Closes the window the way Escape does, without touching the search.</summary>
    internal void Close() => _done();

    /// <summary>
    /// Reads the chosen row's entry (the first match when none is) through <c>_entries.Detail</c> and runs the command it
    /// hands back; closes the window once the clipboard took the value, and otherwise says
    /// why, in words.
    /// </summary>
    private async Task CopyAsync(Func<EntryDetailViewModel, IAsyncRelayCommand?> command, string missing)
    {
        if (!Asks || _entries.Rows.Count == 0)
        {
            return;
        }

        // The copy acts on the highlighted row; the first match only when none of the matches is chosen.
        if (Selected is null)
            _entries.ChooseFirstMatch();
        Message = null;
        EntryDetailViewModel? detail = _entries.Detail;
        if (detail is null)
        {
            // Error may itself be null, and then no message shows.
            Message = _entries.Error;
            return;
        }

        IAsyncRelayCommand? copy = command(detail);
        // A null command (an entry with no Totp) and a command that can't run both give the
        // caller's own "missing" text.
        if (copy is null || !copy.CanExecute(null))
        {
            Message = missing;
            return;
        }

        // Landings is used as a counter taken before and after the copy. If it was 4 and becomes
        // 5, the window closes. If it stays 4, the message falls back from Failure to Error to the
        // fixed text.
        int landed = _clipboard.Landings;
        await copy.ExecuteAsync(null).ConfigureAwait(true);
        if (_clipboard.Landings > landed)
        {
            _done();
        }
        else
        {
            Message = _clipboard.Failure ?? _entries.Error ?? "That couldn't be copied. Try again.";
        }
    }

    /// <summary>Whether the hint shows, which it does until the search has been filled.</summary>
    internal bool ShowsHint => !Asks;

    /// <summary>
    /// The no-match note shows only for a non-blank search. A blank search shows the hint instead,
    /// even though Rows is empty then too.
    /// </summary>
    internal bool ShowsNoMatch => Asks && Rows.Count == 0;

    /// <summary>The note an empty list shows.</summary>
    internal string NoMatch => _entries.ListEmptyNote;

    /// <summary>Whether the search has been filled; until then the window only watches.</summary>
    private bool Asks => _entries.Search.Trim().Length > 0;

    /// <summary>Rebuilds the rows, or carries an error from the page behind up to this one.</summary>
    private void OnEntriesChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(EntriesViewModel.Rows))
        {
            // A row with no Vault gets an empty vault title, which QuickSearchRow.ToString then
            // leaves out.
            Rows = Asks
                ? [.. _entries.Rows.Select(row => new QuickSearchRow(
                    row, row.Vault is { } holder ? _vaultTitle(holder) : string.Empty))]
                : [];
            OnPropertyChanged(nameof(Rows));
            OnPropertyChanged(nameof(HasRows));
            // The rows are new wrapper objects, so Selected is raised again even if the chosen
            // EntryRow did not change.
            OnPropertyChanged(nameof(Selected));
            CopyPasswordCommand.NotifyCanExecuteChanged();
            OpenInWindowCommand.NotifyCanExecuteChanged();
            OnPropertyChanged(nameof(ShowsNoMatch));
            OnPropertyChanged(nameof(NoMatch));
        }
        else if (e.PropertyName == nameof(EntriesViewModel.Selected))
        {
            OnPropertyChanged(nameof(Selected));
            CopyPasswordCommand.NotifyCanExecuteChanged();
            OpenInWindowCommand.NotifyCanExecuteChanged();
        }
        else if (e.PropertyName == nameof(EntriesViewModel.Error)
            && _entries.Error is { } error)
        {
            // Only a non-null Error is carried over, so clearing the error in the wrapped object
            // leaves this Message in place.
            Message = error;
        }
    }

    public void Dispose()
    {
        // The handler is removed first, so disposing the wrapped object raises nothing back into
        // this view model.
        _entries.PropertyChanged -= OnEntriesChanged;
        _entries.Dispose();
    }
}
