/*
 * Builds the item visuals in code: a member row, a trimmed name cell and a wrapped text line. Each
 * static builder returns a new control whose content comes only from bindings, so one builder can
 * serve every item once the item is set as its data context. The row reads Name, Description,
 * Summary, IsVisible, DetailText, Environment and RemoveCommand from that context, while the other
 * two builders read Name or the context object itself.
 */
#pragma warning disable 1591
namespace Qualelia.App.Views {
    using System;
    using Avalonia;
    using Avalonia.Automation;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Data;
    using Avalonia.Layout;
    using Avalonia.Media;
    using Avalonia.Markup.Xaml;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Media.Imaging;
    using Avalonia.Media.TextFormatting;
    using Qualelia.App.Controls;
    using Qualelia.App.Resources;
    
    
    /// <summary>
    /// EnvSetsView
    /// </summary>
    internal sealed partial class EnvSetsView : Avalonia.Controls.UserControl {
        
        private static Control BuildMemberRow() {
            var separator = new Border {
                Height = 1,
                Margin = new Thickness(14, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Top,
            };
            separator.Bind(Border.BackgroundProperty, separator.GetResourceObservable("KpBorderSubtle"));
            // The separator is shown only when the bound Environment value is true.
            separator.Bind(Visual.IsVisibleProperty, new Binding("Environment"));
            
            var nameText = new TextBlock();
            nameText.Classes.Add("primary");
            nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            nameText.TextWrapping = TextWrapping.Wrap;
            nameText.Bind(ToolTip.TipProperty, new Binding("Description"));
            
            var summaryText = new TextBlock();
            summaryText.Classes.Add("size-13");
            summaryText.Classes.Add("muted");
            summaryText.Bind(TextBlock.TextProperty, new Binding("Summary"));
            // Whether the summary shows depends on the item's IsVisible value, not on whether
            // Summary is empty.
            summaryText.Bind(Visual.IsVisibleProperty, new Binding("IsVisible"));
            summaryText.TextWrapping = TextWrapping.Wrap;
            
            var nameStack = new StackPanel {
                Spacing = 2,
                VerticalAlignment = VerticalAlignment.Center,
            };
            nameStack.Children.Add(nameText);
            nameStack.Children.Add(summaryText);
            
            var detailText = new TextBlock();
            // Column 1 is the middle, 4* column of the grid built below.
            Grid.SetColumn(detailText, 1);
            detailText.Classes.Add("secondary");
            detailText.Classes.Add("size-13");
            // The same Environment value that shows the separator also adds the mono class to the
            // detail text.
            detailText.BindClass("mono", new Binding("Environment"), null);
            detailText.VerticalAlignment = VerticalAlignment.Center;
            detailText.Bind(TextBlock.TextProperty, new Binding("DetailText"));
            detailText.TextWrapping = TextWrapping.Wrap;
            
            var removeButton = new Button();
            removeButton.Classes.Add("ghost");
            removeButton.Classes.Add("icon");
            removeButton.Classes.Add("sm");
            removeButton.Bind(Button.CommandProperty, new Binding("RemoveCommand"));
            ToolTip.SetTip(removeButton, Strings.TakeThisItemOutOfTheStage);
            // The tooltip is a fixed string, but the accessible name follows each item's Name, so
            // screen readers can tell the remove buttons apart.
            removeButton.Bind(AutomationProperties.NameProperty, new Binding("Name"));
            removeButton.Content = new KpIcon {
                Icon = "x",
                Size = 14,
            };
            
            var actions = new StackPanel {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(actions, 2);
            actions.Classes.Add("row-actions");
            actions.Children.Add(removeButton);
            
            // Suppose the grid gets 600 pixels and the actions column needs 28. The two 12-pixel
            // gaps leave 548 pixels, split 3:4, so the name column gets about 235 and the detail
            // column about 313.
            var grid = new Grid {
                ColumnDefinitions = new ColumnDefinitions("3*,4*,Auto"),
                ColumnSpacing = 12,
                Margin = new Thickness(14, 8, 14, 8),
                MinHeight = 24,
            };
            grid.Children.Add(nameStack);
            grid.Children.Add(detailText);
            grid.Children.Add(actions);
            
            // A Panel lays its children on top of each other. The top-aligned one-pixel separator
            // therefore sits along the grid's top edge, indented 14 to match the grid's left
            // margin.
            var panel = new Panel();
            panel.Children.Add(separator);
            panel.Children.Add(grid);
            
            // A transparent background, unlike no background, lets the row's empty areas receive
            // pointer input.
            var row = new Border {
                Background = Brushes.Transparent,
                Child = panel,
            };
            row.Classes.Add("member-row");
            return row;
        }
        
        /// <summary>
        /// The name stays on one line with an ellipsis, and the tooltip repeats the full Name so
        /// any cut-off text can still be read.
        /// </summary>
        private static Control BuildNameCell() {
            var text = new TextBlock();
            text.Bind(TextBlock.TextProperty, new Binding("Name"));
            text.TextTrimming = TextTrimming.CharacterEllipsis;
            text.Bind(ToolTip.TipProperty, new Binding("Name"));
            return text;
        }
        
        private static Control BuildItemText() {
            var text = new TextBlock();
            text.Classes.Add("body");
            text.Classes.Add("primary");
            // A binding with no path uses the data context itself as the text.
            text.Bind(TextBlock.TextProperty, new Binding());
            text.TextWrapping = TextWrapping.Wrap;
            // The bottom margin separates one item's text from the next.
            text.Margin = new Thickness(0, 0, 0, 4);
            return text;
        }
    }
    
}
