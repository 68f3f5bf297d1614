/*
 * Keeps one subscription to the data context's entries view model and, through it, one to its
 * current detail view model, moving each whenever either is replaced. A detail's field-added event
 * then locates the new row's name box and focuses it. Handlers attached once in the constructor
 * handle visibility and title focus.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Qualelia.App.Controls;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class EditItemSheet : UserControl
{
    private EntriesViewModel? _entries;
    private EntryDetailViewModel? _detail;

    public EditItemSheet()
    {
        InitializeComponent();

        // Every showing of the editor starts with revealed values hidden again.
        PropertyChanged += (_, change) =>
        {
            if (change.Property == IsVisibleProperty && change.NewValue is bool visible && visible)
                RevealedValue.HideShown();
        };

        this.FindControl<TextBox>("DraftTitle")!.GotFocus += (sender, e) =>
        {
            // Pointer focus is skipped so a click can place the caret.
            if (e.NavigationMethod != NavigationMethod.Pointer && sender is TextBox box)
                box.SelectAll();
        };
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Detaching from the old entries first keeps a replaced data context from calling back
        // into this sheet.
        if (_entries is not null)
            _entries.PropertyChanged -= OnEntriesChanged;
        _entries = DataContext as EntriesViewModel;
        if (_entries is not null)
            _entries.PropertyChanged += OnEntriesChanged;
        // A new data context brings its own detail, or none, so the detail subscription is moved
        // too.
        WatchDetail();
    }

    private void OnEntriesChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Detail")
            WatchDetail();
    }

    private void WatchDetail()
    {
        if (_detail is not null)
            _detail.EditedFieldAdded -= FocusEditedFieldName;
        _detail = _entries?.Detail;
        if (_detail is not null)
            _detail.EditedFieldAdded += FocusEditedFieldName;
    }

    // When a field is added, its Name box is brought into view and focused.
    private void FocusEditedFieldName(object? sender, EditedFieldRow added)
    {
        // Deferred so the search runs after pending dispatcher work, when the new row can exist.
        Dispatcher.UIThread.Post(() =>
        {
            // Every row's box shares this name, so the DataContext reference picks the added row's
            // box.
            var name = this.GetVisualDescendants().OfType<TextBox>()
                .FirstOrDefault(box => box.Name == "EditedFieldName"
                    && ReferenceEquals(box.DataContext, added));
            if (name is null) return;
            name.BringIntoView();
            name.Focus(NavigationMethod.Tab);
        }, DispatcherPriority.Background);
    }
}
