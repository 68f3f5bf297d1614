/*
 * Moves keyboard focus to the dialog's next action. It follows whichever SharingViewModel is the
 * DataContext and refocuses when that context arrives or IsMade becomes true. The search is posted
 * at Loaded priority so the controls and their visibility are settled first.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

/// <summary>
/// The share-as-encrypted-link dialog: sign in (once), give recipients, get a link.
/// </summary>
internal sealed partial class ShareDialogView : UserControl
{
    /// <summary>
    /// The model currently subscribed to, kept so its handler can be removed when the DataContext
    /// changes.
    /// </summary>
    private SharingViewModel? _shown;

    public ShareDialogView() => InitializeComponent();

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Unsubscribe first so a replaced model no longer moves focus in this view.
        if (_shown != null) _shown.PropertyChanged -= OnShownChanged;
        _shown = DataContext as SharingViewModel;
        if (_shown != null)
        {
            _shown.PropertyChanged += OnShownChanged;
            FocusFirst();
        }
    }

    /// <summary>
    /// Every other property change is ignored.
    /// </summary>
    private void OnShownChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Just made: move focus to Done.
        if (e.PropertyName == nameof(SharingViewModel.IsMade) && _shown?.IsMade == true) FocusFirst();
    }

    private void FocusFirst() => Dispatcher.UIThread.Post(() =>
    {
        // Find the control by name from here — works whether we're in a popup (detached from
        // codegen scope) or in the tree. First visible one wins: Done, Create link, Retry,
        // then the sign-in email.
        var target = new Control?[] {
            this.FindControl<Button>("DoneShare"),
            this.FindControl<Button>("CreateLink"),
            this.FindControl<Button>("RetryShare"),
            this.FindDescendantOfType<AccountSignInView>()?.FindControl<TextBox>("SignInEmail"),
        }.FirstOrDefault(control => control != null && control.IsEffectivelyVisible);
        // When nothing is visible, target is null and focus is left where it was.
        target?.Focus();
    }, DispatcherPriority.Loaded);
}
