/*
 * Moves keyboard focus to the control the current receive step needs. Each data-context change
 * detaches from the previous view model, attaches to the new one and focuses the link entry. Later
 * property changes on that view model choose the next target. Focus is posted to the UI thread at
 * Loaded priority, so the choice is made after the triggering handler returns.
 */
using System.ComponentModel;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class ReceiveShareView : UserControl
{
    private ReceiveShareViewModel? _shown;

    public ReceiveShareView() => InitializeComponent();

    protected override void OnDataContextChanged(System.EventArgs e)
    {
        base.OnDataContextChanged(e);

        // Detaching here stops a replaced view model from still moving focus in this view.
        if (_shown is not null)
            _shown.PropertyChanged -= OnShownChanged;

        _shown = DataContext as ReceiveShareViewModel;
        if (_shown is null) return;

        _shown.PropertyChanged += OnShownChanged;
        FocusFirst("ReceiveLink", "OpenReceived", "CloseReceive");
    }

    // When a step's input or answer appears, focus it so the user can act
    // without having to find it first.
    private void OnShownChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            // Only the change to true acts; IsReady turning false leaves focus alone.
            case nameof(ReceiveShareViewModel.IsReady) when _shown is { IsReady: true }:
                FocusFirst("ReceivePassphrase", "OpenReceived");
                break;
            case nameof(ReceiveShareViewModel.IsAskingToLeave):
                // While the leave prompt is shown, the keep button gets focus; once it closes,
                // focus returns to save or close.
                FocusFirst(_shown is { IsAskingToLeave: true }
                    ? ["KeepReceived"]
                    : ["AddReceivedToVault", "CloseReceived"]);
                break;
        }
    }

    /// <summary>
    /// Names with no match, or controls that are hidden or disabled, are skipped; if none
    /// qualifies, focus stays where it was.
    /// </summary>
    private void FocusFirst(params string[] names)
        => Dispatcher.UIThread.Post(() => names
            .Select(name => this.FindControl<Control>(name))
            .FirstOrDefault(control => control is { IsEffectivelyVisible: true, IsEffectivelyEnabled: true })
            ?.Focus(), DispatcherPriority.Loaded);
}
