/*
 * The trash: the items the vault's recycle bin holds, in the window's trash table's order (newest
 * first unless another is chosen), with the chosen one's detail. Restore puts it back where it was
 * deleted from (or at the top level); Delete for good and Empty trash each ask first
 * (AskPurge/AskEmpty, then Purge/Empty or Cancel). Writes go through the session and end in Read.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>One deleted item in the trash list.</summary>
internal sealed record TrashRow(EntryName Name, string Id, string Title, string FolderName, bool FolderExists, DateTimeOffset? Deleted)
{
    /// <summary>
    /// An empty FolderName means the item was deleted from the top level, because Read turns a
    /// missing TrashedFrom into an empty string.
    /// </summary>
    internal string Subtitle => FolderName.Length == 0 ? "Top level" : FolderName;
    /// <summary>
    /// Read sets FolderExists to true for the top level, so the tip appears only when the named
    /// folder is gone and the item would come back at the top level.
    /// </summary>
    internal string? SubtitleTip => FolderExists ? null : Strings.ComesBackAtTheTopLevel;
    internal string DeletedWhen => UseText.LocalMinute(Deleted);
}

/// <summary>The trash screen.</summary>
internal sealed partial class TrashViewModel : ObservableObject, IDisposable
{
    private readonly AppVaultSession _session;

    /// <summary>
    /// Pass the window's own table to share its order. Otherwise a fresh trash table is made for
    /// this screen alone.
    /// </summary>
    internal TrashViewModel(AppVaultSession session, TableState? table = null)
    {
        ArgumentNullException.ThrowIfNull(session);
        _session = session;
        Table = table ?? TableStates.NewTrash();
        // Any change of order reads the trash again. The table keeps this model reachable through
        // this handler until Dispose removes it.
        Table.OrderChanged += Read;
        Read();
    }

    /// <summary>Told after an item comes back; the shell counts its places again.</summary>
    internal Action? ItemsChanged { get; init; }

    internal string Title => Strings.Trash;
    internal string Intro => "Deleted items stay here until you delete them for good or empty the trash.";
    internal IReadOnlyList<TableColumn> SortOptions => Table.Columns;

    /// <summary>The trash table's order; the window's own where the shell made this screen.</summary>
    internal TableState Table { get; }

    /// <summary>
    /// Setting Rows refreshes the empty-state texts and re-checks whether Empty trash can run.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEmpty), nameof(EmptyText), nameof(EmptyPrompt))]
    [NotifyCanExecuteChangedFor(nameof(AskEmptyCommand))]
    internal partial IReadOnlyList<TrashRow> Rows { get; private set; } = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasDetail), nameof(ShowsPlaceholder), nameof(DetailTitle), nameof(PurgePrompt))]
    [NotifyCanExecuteChangedFor(nameof(RestoreCommand), nameof(AskPurgeCommand))]
    internal partial TrashRow? Selected { get; set; }

    internal IList<object> SelectedRows { get; } = new System.Collections.ObjectModel.ObservableCollection<object>();
    internal bool IsMany => SelectedRows.Count > 1;
    internal bool IsCompact { get; set; }

    internal bool IsEmpty => Rows.Count == 0;
    internal string EmptyText => "The trash is empty.";
    internal bool HasDetail => Selected is not null;
    internal bool ShowsPlaceholder => !HasDetail && !IsEmpty;
    internal string? DetailTitle => Selected?.Title;

    [ObservableProperty] internal partial bool IsConfirmingPurge { get; private set; }
    [ObservableProperty] internal partial bool IsConfirmingEmpty { get; private set; }

    internal string PurgePrompt => $"Delete “{Selected?.Title}” for good? This can't be undone.";
    /// <summary>
    /// For one row this reads "Delete the item in the trash for good?", and for three rows it reads
    /// "Delete all 3 items in the trash for good?".
    /// </summary>
    internal string EmptyPrompt => $"Delete {(Rows.Count == 1 ? "the item" : $"all {Rows.Count} items")} in the trash for good? This can't be undone.";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    internal partial string? Error { get; private set; }

    internal bool HasError => Error is not null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNotice))]
    internal partial string? Notice { get; private set; }

    internal bool HasNotice => Notice is not null;

    /// <summary>Reads the trash again from the vault.</summary>
    internal void Read()
    {
        // With no unlocked vault the list is shown empty and nothing is read.
        if (_session.Unlocked is not { } vault)
        {
            Rows = [];
            return;
        }
        // An item counts as trashed when it shows up with includeTrash but not without it. Items
        // are matched by Uuid with ordinal comparison. For example, A and B in place and C in the
        // bin yield only C.
        var kept = vault.ReadEntries().Select(entry => entry.Uuid).ToHashSet(StringComparer.Ordinal);
        // Folder paths are collected once here so each row can tell cheaply whether its original
        // folder still exists.
        var groups = vault.ReadGroupPaths().ToHashSet(StringComparer.Ordinal);
        var rows = vault.ReadEntries(includeTrash: true).Where(entry => !kept.Contains(entry.Uuid)).Select(entry =>
        {
            // The Uuid is added to the name so that RestoreEntry and DeleteForGood act on this
            // exact entry, even when another item has the same title.
            var name = EntryName.Of(entry) with { Uuid = entry.Uuid };
            var from = vault.TrashedFrom(name) ?? string.Empty;
            return new TrashRow(name, entry.Uuid ?? string.Empty, EntryNameSanitizer.Sanitize(entry.Title, EntryNameSanitizer.MaximumLength).Text,
                from, from.Length == 0 || groups.Contains(from), vault.TrashedAt(name));
        });
        // Rows sort by title, by original folder, or by deletion time, depending on the chosen
        // column. Rows that tie are then ordered by title.
        Rows = [.. TableSorting.Sorted(rows, Table.Order, (row, column) => column switch
        {
            TableStates.Title => new SortValue(row.Title),
            TableStates.DeletedFrom => new SortValue(row.FolderName),
            _ => SortValue.At(row.Deleted?.UtcTicks),
        }, (left, right) => TableSorting.CompareText(left.Title, right.Title))];
        // Every read builds new row records, so the selection is found again by Id. If that item
        // is no longer in the trash, the selection is dropped.
        var chosen = Selected;
        Selected = chosen is null ? null : Rows.FirstOrDefault(row => row.Id == chosen.Id);
    }

    [RelayCommand]
    private void SortBy(TableColumn column) => Table.Press(column.Key);

    internal IRelayCommand SortCommand => SortByCommand;

    [RelayCommand]
    private void Back() => Selected = null;

    private bool HasSelection() => Selected is not null;

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void Restore()
    {
        if (Selected is not { } row)
            return;
        // The second argument decides success: coming back to the original folder or to the top
        // level both count as restored.
        var result = _session.Write(vault => vault.RestoreEntry(row.Name), outcome => outcome is RestoreOutcome.Restored or RestoreOutcome.RestoredToRoot);
        // An occupied destination gets its own message. Any other failure is worded by the result
        // itself.
        Error = result.Value == RestoreOutcome.DestinationOccupied
            ? $"An item called “{row.Title}” is already where this one comes back to. Rename that one first."
            : result.Problem("restore it again");
        Notice = Error is null ? $"“{row.Title}” is back." : null;
        // The selection is cleared before Read, so the detail panel closes even when the item
        // stays in the trash after a failure.
        Selected = null;
        Read();
        // Only a restore tells the shell to recount, because only a restore puts an item back
        // among the places.
        ItemsChanged?.Invoke();
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void AskPurge() => IsConfirmingPurge = true;

    [RelayCommand]
    private void CancelPurge() => IsConfirmingPurge = false;

    [RelayCommand]
    private void Purge()
    {
        // The confirmation closes first, so it is dismissed even when nothing is selected.
        IsConfirmingPurge = false;
        if (Selected is not { } row)
            return;
        var result = _session.Write(vault => vault.DeleteForGood(row.Name), deleted => deleted);
        Error = result.Problem("delete it again");
        Notice = Error is null ? $"“{row.Title}” is deleted for good." : null;
        Selected = null;
        Read();
    }

    private bool HasRows() => !IsEmpty;

    [RelayCommand(CanExecute = nameof(HasRows))]
    private void AskEmpty() => IsConfirmingEmpty = true;

    [RelayCommand]
    private void CancelEmpty() => IsConfirmingEmpty = false;

    [RelayCommand]
    private void Empty()
    {
        IsConfirmingEmpty = false;
        // The rows are captured as they stood when the person confirmed. The write then deletes
        // each of them and counts how many DeleteForGood reported as deleted.
        var rows = Rows;
        // The write counts as done when at least one item was deleted.
        var result = _session.Write(vault => rows.Count(row => vault.DeleteForGood(row.Name)), deleted => deleted > 0);
        // A NothingToSave outcome is not shown as an error, so the trash is then reported as
        // empty.
        Error = result.Outcome == WriteOutcome.NothingToSave ? null : result.Problem("empty it again");
        Notice = Error is null ? "The trash is empty." : null;
        Selected = null;
        Read();
    }

    /// <summary>Stops following the window's trash table, once the page is left.</summary>
    public void Dispose() => Table.OrderChanged -= Read;
}
