/*
 * Wraps one immutable ImportRow for binding on the import screen. Edits to Destination or Include
 * build a modified copy with a with-expression and hand it to Change, which swaps the row, raises
 * notifications for Row and both properties, and then calls the owner's callback. Problem and
 * Blocks are set together only through Show.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using Qualelia.Core;
using Qualelia.Core.Import;

namespace Qualelia.App.ViewModels;

// One parsed import row: its source, destination, and details shown only when it's a problem.
internal sealed partial class ImportRowViewModel : ObservableObject
{
    /// <summary>
    /// Owner callback, run once after every accepted edit to Destination or Include.
    /// </summary>
    private readonly Action _changed;
    private ImportRow _row;

    internal ImportRowViewModel(ImportRow row, Action changed)
    {
        _row = row;
        _changed = changed;
    }

    internal ImportRow Row => _row;

    // The row's source group, sanitized for display.
    internal string SourceGroup => _row.IsRootEntries
        ? "(top level)"
        : EntryNameSanitizer.SanitizePath(_row.SourceGroup, 16, EntryNameSanitizer.MaximumLength).Text;

    // The row's entry count.
    internal int Count => _row.EntryCount;

    internal string CountText => Count.ToString(CultureInfo.InvariantCulture);

    // Where this row's entries will land.
    internal string Destination
    {
        get => _row.Destination;
        // A null from the view is stored as an empty destination.
        set => Change(_row with { Destination = value ?? string.Empty });
    }

    internal bool Include
    {
        get => _row.Include;
        set => Change(_row with { Include = value });
    }

    // A warning (Blocks false) can be imported past; an error (Blocks true) blocks that row.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasProblem))]
    internal partial string Problem { get; private set; } = string.Empty;

    [ObservableProperty]
    internal partial bool Blocks { get; private set; }

    internal bool HasProblem => Problem.Length > 0;

    /// <summary>
    /// Passing an empty problem clears HasProblem; blocks is stored as given either way.
    /// </summary>
    internal void Show(string problem, bool blocks)
    {
        Problem = problem;
        Blocks = blocks;
    }

    private void Change(ImportRow row)
    {
        // SetProperty compares rows by value, so writing back an unchanged destination or flag
        // raises nothing and skips the callback.
        if (SetProperty(ref _row, row, nameof(Row)))
        {
            // A new row may carry a new destination or include flag, and the owner is told of the change.
            OnPropertyChanged(nameof(Destination));
            OnPropertyChanged(nameof(Include));
            // The callback runs last, so the owner already sees the new Destination and Include.
            _changed();
        }
    }
}
