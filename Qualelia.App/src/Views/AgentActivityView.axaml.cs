/*
 * Code-behind that finds the split and the agent list by name, then routes taps and Enter or Space
 * on a list item to the view model's Open with that item's AgentRow. Heading items are made inert
 * as their containers are prepared. A change to the split's ShowsBack posts a focus move to the
 * dispatcher, which runs once the layout has settled.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Qualelia.App.Controls;
using Qualelia.App.ViewModels;
using AvaloniaListBox = Avalonia.Controls.ListBox;
using AvaloniaListBoxItem = Avalonia.Controls.ListBoxItem;
using AvaloniaThreading = Avalonia.Threading;

namespace Qualelia.App.Views;

internal sealed partial class AgentActivityView : UserControl
{
    private readonly ListDetail _split;
    private readonly AvaloniaListBox _rows;

    public AgentActivityView()
    {
        InitializeComponent();
        // Lookups must follow InitializeComponent, and the null-forgiving operator assumes both
        // names exist in the markup.
        _split = this.FindControl<ListDetail>("Split")!;
        _split.PropertyChanged += OnSplitChanged;
        _rows = this.FindControl<AvaloniaListBox>("AgentRows")!;
        // Handlers sit on the list with Bubble routing, so events raised inside any item reach
        // them.
        _rows.AddHandler(InputElement.TappedEvent, OnRowTapped, RoutingStrategies.Bubble);
        _rows.AddHandler(InputElement.KeyDownEvent, OnRowKeyDown, RoutingStrategies.Bubble);
        _rows.ContainerPrepared += OnRowPrepared;
    }

    /// Headings are focus stops neither the mouse nor the keyboard can act on — mark them
    /// so when their item is set up.
    private static void OnRowPrepared(object? sender, ContainerPreparedEventArgs e)
    {
        // Flags are set both ways because a container can be reused for a different item.
        var heading = e.Container.DataContext is AgentListHeading;
        e.Container.Focusable = !heading;
        e.Container.IsEnabled = !heading;
        e.Container.Classes.Set("heading", heading);
    }

    /// <summary>
    /// Null when DataContext is another type, and then no row opens.
    /// </summary>
    private AgentActivityViewModel? Model => DataContext as AgentActivityViewModel;

    private void OnSplitChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property != ListDetail.ShowsBackProperty) return;
        // Whichever way the split flips moves focus somewhere sensible — into the detail's
        // Back button on the way in, back onto the row on the way out.
        AvaloniaThreading.Dispatcher.UIThread.Post(MoveFocusWithSplit, AvaloniaThreading.DispatcherPriority.Loaded);
    }

    private void OnRowTapped(object? sender, TappedEventArgs e)
    {
        // Climbs from the tapped visual to its item, so a tap on empty list space finds none and
        // does nothing.
        var item = (e.Source as Avalonia.Visual)?.GetSelfAndVisualAncestors()
            .OfType<AvaloniaListBoxItem>().FirstOrDefault();
        if (item?.DataContext is AgentRow row) Model?.Open(row);
    }

    private void OnRowKeyDown(object? sender, KeyEventArgs e)
    {
        // Other keys pass through, leaving list navigation intact.
        if (e.Key is not (Key.Enter or Key.Space)) return;
        // Acts on the selection, and the type test skips headings and an empty selection.
        if (_rows.SelectedItem is AgentRow row)
        {
            Model?.Open(row);
            e.Handled = true;
        }
    }

    /// Where the eye lands after a switch: the Back button when the detail replaced the
    /// list, the list row when it came back. Only while this view is actually on screen.
    private void MoveFocusWithSplit()
    {
        // Skips the focus move unless this view's window is visible.
        if (TopLevel.GetTopLevel(this) is not Window { IsVisible: true }) return;
        Avalonia.Input.IInputElement? target = _split.ShowsBack
            ? this.FindControl<Button>("BackToList")
            : _rows;
        target?.Focus(NavigationMethod.Tab);
    }
}
