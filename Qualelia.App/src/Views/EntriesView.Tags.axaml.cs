/*
 * Builds three pieces of the entries list in code, each a fresh control tree whose content comes
 * only from bindings against whatever DataContext it is placed under. The chip reads tag
 * properties, the message line shows its DataContext directly, and the status row reads ActiveTag,
 * ActiveTagText, IsFilterActive and FilterHint. The methods are static and share no state.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Qualelia.App.Controls;

#nullable enable
namespace Qualelia.App.Views
{
    internal sealed partial class EntriesView : UserControl
    {
        /// <summary>
        /// Tag chip: shield/warning marker icons followed by the tag's name, with tooltip and
        /// accessible name bound to the tag.
        /// </summary>
        private static Control BuildTagChip()
        {
            var chip = new Border
            {
                Margin = new Thickness(6, 0, 0, 6)
            };
            chip.Classes.Add("chip");
            chip.Classes.Add("tag");
            // The tooltip and accessible name sit on the Border rather than the text, so hovering
            // anywhere on the chip, icons included, shows the tip and screen readers hear one name
            // for the whole chip.
            chip.Bind(ToolTip.TipProperty, new Binding("Tooltip"));
            chip.Bind(AutomationProperties.NameProperty, new Binding("AccessibleName"));

            var content = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };
            chip.Child = content;

            var secureIcon = new KpIcon
            {
                Margin = new Thickness(0, 0, 4, 0),
                Icon = "shield-check",
                Size = 14
            };
            content.Children.Add(secureIcon);
            // A resource observable, unlike a one-time lookup, keeps the icon colour following
            // theme changes.
            secureIcon.Bind(KpIcon.ForegroundProperty, secureIcon.GetResourceObservable("KpTextSecondary"));
            // Each icon's visibility is bound on its own, so a tag that is both secure and warned
            // shows both icons, and one with neither shows only its name.
            secureIcon.Bind(Visual.IsVisibleProperty, new Binding("IsSecure"));

            var warningIcon = new KpIcon
            {
                Margin = new Thickness(0, 0, 4, 0),
                Icon = "alert-triangle",
                Size = 14
            };
            content.Children.Add(warningIcon);
            warningIcon.Bind(KpIcon.ForegroundProperty, warningIcon.GetResourceObservable("KpTextSecondary"));
            warningIcon.Bind(Visual.IsVisibleProperty, new Binding("HasWarning"));

            var name = new TextBlock();
            content.Children.Add(name);
            name.Bind(TextBlock.TextProperty, new Binding("Name"));
            name.TextTrimming = TextTrimming.CharacterEllipsis;

            return chip;
        }

        /// <summary>
        /// Single secondary message line bound to the item itself.
        /// </summary>
        private static Control BuildMessageLine()
        {
            var line = new TextBlock();
            line.Classes.Add("secondary");
            line.Classes.Add("size-13");
            line.HorizontalAlignment = HorizontalAlignment.Right;
            // A Binding with no path targets the DataContext itself, so the item object becomes
            // the text.
            line.Bind(TextBlock.TextProperty, new Binding());
            line.TextTrimming = TextTrimming.CharacterEllipsis;
            line.Margin = new Thickness(0, 2, 0, 2);
            return line;
        }

        /// <summary>
        /// Status row: the active tag (with its secure marker and tooltip) and a right-docked hint
        /// that switches between muted and secondary styling.
        /// </summary>
        private static Control BuildTagStatusRow()
        {
            var row = new DockPanel
            {
                Margin = new Thickness(0, 2, 0, 2),
                HorizontalAlignment = HorizontalAlignment.Right
            };

            var hint = new TextBlock();
            // DockPanel arranges children in the order they are added, so the hint goes first to
            // claim its right-hand space; tagText, added last, fills whatever width remains.
            row.Children.Add(hint);
            DockPanel.SetDock(hint, Dock.Right);
            hint.Margin = new Thickness(12, 0, 0, 0);
            hint.Classes.Add("size-13");
            // The two class bindings are complements, so only one of muted or secondary applies
            // whenever IsFilterActive resolves.
            hint.BindClass("muted", new Binding("!IsFilterActive"), null);
            hint.BindClass("secondary", new Binding("IsFilterActive"), null);
            hint.Bind(TextBlock.TextProperty, new Binding("FilterHint"));
            hint.TextWrapping = TextWrapping.Wrap;
            hint.VerticalAlignment = VerticalAlignment.Center;

            var secureIcon = new KpIcon();
            row.Children.Add(secureIcon);
            DockPanel.SetDock(secureIcon, Dock.Left);
            secureIcon.Icon = "shield-check";
            secureIcon.Size = 14;
            secureIcon.Margin = new Thickness(0, 0, 4, 0);
            secureIcon.VerticalAlignment = VerticalAlignment.Center;
            secureIcon.Bind(KpIcon.ForegroundProperty, secureIcon.GetResourceObservable("KpTextSecondary"));
            // The false fallback hides the icon when ActiveTag is null or the path cannot resolve,
            // instead of leaving it visible.
            secureIcon.Bind(Visual.IsVisibleProperty, new Binding("ActiveTag.IsSecure")
            {
                FallbackValue = false
            });

            var tagText = new TextBlock();
            row.Children.Add(tagText);
            tagText.Classes.Add("size-13");
            tagText.Bind(TextBlock.TextProperty, new Binding("ActiveTagText"));
            // With no active tag, the null fallback leaves the text without a tooltip.
            tagText.Bind(ToolTip.TipProperty, new Binding("ActiveTag.Tooltip")
            {
                FallbackValue = null
            });
            tagText.TextTrimming = TextTrimming.CharacterEllipsis;
            tagText.VerticalAlignment = VerticalAlignment.Center;

            return row;
        }
    }
}
