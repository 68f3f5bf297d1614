/*
 * Turns a tap anywhere on a row into that row's open command by walking up from the tapped visual
 * to the nearest input control or row grid.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

/// <summary>
/// The Insights page: security cards for the chosen vault, rows of items to
/// act on, and checks on the other vaults.
/// </summary>
internal sealed partial class RecommendationsView : UserControl
{
    public RecommendationsView()
    {
        InitializeComponent();
        // A row in this view is clickable as a whole (OpenCommand).
        AddHandler(InputElement.TappedEvent, OpenTappedRow, RoutingStrategies.Direct | RoutingStrategies.Bubble);
    }

    // A tap on a row that opens something. The taps that *aren't* "open" come
    // first: a nested button or a control's own surface.
    private static void OpenTappedRow(object? sender, TappedEventArgs e)
    {
        // The walk starts at the innermost visual; a null or non-visual source gives an empty
        // walk, so the tap is ignored.
        foreach (var v in (e.Source as Visual)?.GetSelfAndVisualAncestors() ?? [])
        {
            // An input control met before the row keeps its own tap, so a button inside a row
            // never also opens the item.
            if (v is Button or ComboBox or TextBox)
                return;
            // Grids without both the opens-item class and a row context are passed over.
            if (v is Grid { Classes: var classes } g
                && g.DataContext is IRecommendationRow row
                && classes.Contains("opens-item"))
            {
                row.OpenCommand.Execute(null);
                // Marked handled so that handlers further up don't also act on this tap.
                e.Handled = true;
                return;
            }
        }
    }
}
