/*
 * Builds the tag area of the item editor: a horizontal wrapping panel that holds the tags, and one
 * chip for each tag. Each chip's tooltip, accessible names, icon visibility, label text and remove
 * command come from bindings against that chip's data context. The chip stores no state of its own
 * and updates whenever the bound object changes.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Qualelia.App.Controls;

namespace Qualelia.App.Views;

internal sealed partial class EditItemSheet : UserControl
{
    private partial class TagTemplates
    {
        public static object BuildTagsPanel(System.IServiceProvider serviceProvider)
        {
            var panel = new WrapPanel();
            // Template priority lets a local value set on the panel override these defaults.
            panel.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            // End alignment pushes each wrapped row's chips against the far edge rather than the
            // start.
            panel.SetValue(WrapPanel.ItemsAlignmentProperty, WrapPanelItemsAlignment.End, BindingPriority.Template);
            return panel;
        }

        public static object BuildTagChip(System.IServiceProvider serviceProvider)
        {
            var chip = new Border();
            chip.Classes.Add("chip");
            chip.Classes.Add("tag");
            // The 6 left and 6 bottom margins keep a gap between neighbouring chips and between
            // wrapped rows.
            chip.Margin = new Thickness(6, 0, 0, 6);
            chip.Bind(ToolTip.TipProperty, new Binding("Tag"));
            chip.Bind(AutomationProperties.NameProperty, new Binding("Display"));

            var dock = new DockPanel();
            chip.Child = dock;

            var removeButton = new Button();
            // The remove button is added first and docked right, so it takes the right edge before
            // the icons and label get their space.
            dock.Children.Add(removeButton);
            DockPanel.SetDock(removeButton, Dock.Right);
            removeButton.Classes.Add("chip-remove");
            removeButton.Bind(AutomationProperties.NameProperty, new Binding("RemoveLabel"));
            removeButton.Bind(ToolTip.TipProperty, new Binding("RemoveLabel"));
            // The command is resolved on the chip's own data context, so each chip removes through
            // its own bound object.
            removeButton.Bind(Button.CommandProperty, new Binding("RemoveCommand"));
            removeButton.Content = new KpIcon
            {
                Icon = "x",
                Size = 14,
            };

            var shieldIcon = new KpIcon();
            dock.Children.Add(shieldIcon);
            DockPanel.SetDock(shieldIcon, Dock.Left);
            shieldIcon.Margin = new Thickness(0, 0, 4, 0);
            shieldIcon.Icon = "shield-check";
            shieldIcon.Size = 14;
            // A dynamic resource keeps the icon colour in step with later changes to that
            // resource.
            shieldIcon.Bind(KpIcon.ForegroundProperty, new DynamicResourceExtension("KpTextSecondary"));
            shieldIcon.Bind(Visual.IsVisibleProperty, new Binding("IsProject"));

            var warningIcon = new KpIcon();
            dock.Children.Add(warningIcon);
            DockPanel.SetDock(warningIcon, Dock.Left);
            warningIcon.Margin = new Thickness(0, 0, 4, 0);
            warningIcon.Icon = "alert-triangle";
            warningIcon.Size = 14;
            warningIcon.Bind(KpIcon.ForegroundProperty, new DynamicResourceExtension("KpTextSecondary"));
            warningIcon.Bind(Visual.IsVisibleProperty, new Binding("IsPii") { FallbackValue = false });

            // The label is added last with no dock, so it fills whatever width the icons and
            // button leave. Long text is cut off with an ellipsis.
            var label = new TextBlock();
            dock.Children.Add(label);
            label.Margin = new Thickness(0, 0, 4, 0);
            label.Bind(TextBlock.TextProperty, new Binding("Display"));
            label.TextTrimming = TextTrimming.CharacterEllipsis;

            return chip;
        }
    }
}
