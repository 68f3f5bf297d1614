/*
 * The item's history section: one EntryRevisionRow per stored version, newest first, against the
 * item as it is now (Current). A version's password is read from the vault only when it is copied
 * or revealed. Restore makes the chosen version current; the present state goes into history.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>An item's earlier versions.</summary>
internal sealed partial class EntryHistoryViewModel : ObservableObject
{
    private readonly EntryDetailViewModel _owner;

    internal EntryHistoryViewModel(EntryDetailViewModel owner) => _owner = owner;

    /// <summary>The item as it is now, which each version is compared with.</summary>
    internal EntryDetailViewModel Current => _owner;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasRows))]
    internal partial IReadOnlyList<EntryRevisionRow> Rows { get; private set; } = [];

    internal bool HasRows => Rows.Count > 0;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RestoreCommand))]
    internal partial EntryRevisionRow? Selected { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ToggleLabel))]
    internal partial bool IsOpen { get; private set; }

    internal string ToggleLabel => IsOpen ? "Hide history" : $"History ({Rows.Count})";

    internal void Read()
    {
        var current = _owner.Session.Unlocked?.Find(_owner.Name)?.Password ?? string.Empty;
        var revisions = _owner.Session.Unlocked?.ReadHistory(_owner.Name) ?? [];
        Rows = [.. revisions.Select(revision => new EntryRevisionRow(this, revision, revision.Fields.Password != current))];
        Selected = null;
        OnPropertyChanged(nameof(ToggleLabel));
    }

    [RelayCommand]
    private void Toggle() => IsOpen = !IsOpen;

    private bool CanRestore() => Selected is not null;

    [RelayCommand(CanExecute = nameof(CanRestore))]
    private void Restore()
    {
        if (Selected is { } row)
            _owner.RestoreRevision(row.Index);
    }

    internal Task Copy(EntryRevisionRow row) =>
        _owner.ReadRevisionPassword(row.Index) is { Length: > 0 } password
            ? _owner.Clipboard.CopyAsync(password, "Earlier password") : Task.CompletedTask;

    internal string Reveal(EntryRevisionRow row) => _owner.ReadRevisionPassword(row.Index) ?? string.Empty;

    internal void Conceal(EntryRevisionRow row) { }
}
