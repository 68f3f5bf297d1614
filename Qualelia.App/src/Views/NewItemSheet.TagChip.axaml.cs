/*
 * Builds the tag chips for the new-item form in code, rather than in markup. Every binding is a
 * path string resolved against the chip's DataContext, so each chip shows whichever tag item it is
 * given. Its tooltip, accessible name, label, trust flags and remove command all come from that
 * item. Inside each chip, a DockPanel lays out the remove button on the right, two state icons on
 * the left and the label in the remaining space.
 */
using System.Net.Http;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Media;
using Qualelia.App.Controls;

namespace Qualelia.App.Views;

internal sealed partial class NewItemSheet : UserControl
{
    private static Control BuildTagChip()
    {
        Border chip = new()
        {
            Margin = new Thickness(6, 0, 0, 6)
        };
        chip.Classes.Add("chip");
        chip.Classes.Add("tag");
        chip.Bind(ToolTip.TipProperty, new Binding("Tooltip"));
        chip.Bind(AutomationProperties.NameProperty, new Binding("AccessibleName"));

        DockPanel row = new();
        chip.Child = row;

        Button remove = new()
        {
            Content = new KpIcon { Icon = "x", Size = 14 }
        };
        // The remove button is docked right and added first, so it keeps its place at the right
        // edge before the label takes up the rest.
        DockPanel.SetDock(remove, Dock.Right);
        remove.Classes.Add("chip-remove");
        remove.Bind(AutomationProperties.NameProperty, new Binding("RemoveLabel"));
        remove.Bind(ToolTip.TipProperty, new Binding("RemoveLabel"));
        remove.Bind(Button.CommandProperty, new Binding("RemoveCommand"));
        row.Children.Add(remove);

        // Both markers are always added, and their IsVisible bindings decide what shows. Whether
        // one, both or neither appears depends on the two flags.
        row.Children.Add(BuildStateIcon("shield-check", "IsVerified"));
        row.Children.Add(BuildStateIcon("alert-triangle", "IsUnverified"));

        TextBlock label = new()
        {
            Margin = new Thickness(0, 0, 4, 0)
        };
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        label.TextTrimming = TextTrimming.CharacterEllipsis;
        // As the last child, the label fills the leftover width by default. Trimming shortens a
        // long label with an ellipsis so the button is not pushed out of view.
        row.Children.Add(label);

        return chip;
    }

    private static KpIcon BuildStateIcon(string icon, string visibleWhen)
    {
        KpIcon state = new()
        {
            Margin = new Thickness(0, 0, 4, 0),
            Icon = icon,
            Size = 14
        };
        DockPanel.SetDock(state, Dock.Left);
        // The colour is taken from a resource observable, so the icon picks up a new value if the
        // KpTextSecondary resource changes.
        state.Bind(KpIcon.ForegroundProperty, state.GetResourceObservable("KpTextSecondary"));
        state.Bind(Visual.IsVisibleProperty, new Binding(visibleWhen));
        return state;
    }
}
