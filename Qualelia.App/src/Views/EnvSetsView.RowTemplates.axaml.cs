/*
 * Builds the row controls for the environment-set view in code rather than markup, with every text
 * pulled through bindings against the row's data context. A preview row is a two-column grid: name
 * and detail on the left, and a right-aligned status that gains the "danger" class while
 * IsAssigned is true. A set row pairs a monogram with title and caption lines. The rows panel
 * stacks the rows with default spacing.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Qualelia.App.Controls;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views
{
    internal sealed partial class EnvSetsView : UserControl
    {
        private static partial class RowTemplates
        {
            public static IDataTemplate CreatePreviewRowTemplate() =>
                new FuncDataTemplate<EnvPastePreviewRow>((_, _) => BuildPreviewRow(), true);

            public static Control BuildPreviewRow()
            {
                // "*,Auto" lets the status column size to its text while the info column takes
                // what remains. For example, in a 600-wide row with status text needing 400, the
                // status is capped at 320 and wraps, leaving the info column 600 − 320 − 12 = 268.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    ColumnSpacing = 12d,
                    Margin = new Thickness(0d, 2d, 0d, 2d),
                };

                var info = new StackPanel
                {
                    Spacing = 2d,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                grid.Children.Add(info);

                var name = new TextBlock
                {
                    Classes = { "mono", "primary", "size-13" },
                    TextTrimming = TextTrimming.CharacterEllipsis,
                };
                // Long names are cut with an ellipsis, so the tooltip carries the full name.
                name.Bind(TextBlock.TextProperty, new Binding("EnvName"));
                name.Bind(ToolTip.TipProperty, new Binding("EnvName"));
                info.Children.Add(name);

                var detail = new TextBlock
                {
                    Classes = { "size-11", "muted" },
                    TextWrapping = TextWrapping.Wrap,
                };
                detail.Bind(TextBlock.TextProperty, new Binding("Detail"));
                detail.Bind(Visual.IsVisibleProperty, new Binding("Detail"));
                info.Children.Add(detail);

                var status = new TextBlock
                {
                    Classes = { "size-13", "secondary" },
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 320d,
                    TextAlignment = TextAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                Grid.SetColumn(status, 1);
                // The class is toggled by the bound value, so the status gets "danger" styling
                // only while IsAssigned is true.
                status.BindClass("danger", new Binding("IsAssigned"), null);
                status.Bind(TextBlock.TextProperty, new Binding("Status"));
                status.Bind(ToolTip.TipProperty, new Binding("EnvName"));
                grid.Children.Add(status);

                return grid;
            }

            public static Control BuildSetRow()
            {
                // The fully transparent brush still counts as a background, so the empty space in
                // the row responds to the pointer, unlike a grid with no background.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                    ColumnSpacing = 12d,
                    Background = new ImmutableSolidColorBrush(Color.FromArgb(0, 255, 255, 255)),
                };

                var monogram = new Monogram
                {
                    Size = 30d,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                monogram.Bind(Monogram.TitleProperty, new Binding("Title"));
                monogram.Bind(Monogram.InitialsProperty, new Binding("Initials"));
                // The monogram takes Title, Initials and Id from the same data context as the text
                // beside it.
                monogram.Bind(Monogram.IdProperty, new Binding("Id"));
                grid.Children.Add(monogram);

                var texts = new StackPanel
                {
                    Spacing = 2d,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                Grid.SetColumn(texts, 1);
                grid.Children.Add(texts);

                var title = new TextBlock
                {
                    Classes = { "row-title" },
                    TextTrimming = TextTrimming.CharacterEllipsis,
                };
                title.Bind(TextBlock.TextProperty, new Binding("Title"));
                title.Bind(ToolTip.TipProperty, new Binding("Title"));
                texts.Children.Add(title);

                var caption = new TextBlock
                {
                    Classes = { "caption" },
                    TextWrapping = TextWrapping.NoWrap,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                };
                caption.Bind(TextBlock.TextProperty, new Binding("Caption"));
                caption.Bind(ToolTip.TipProperty, new Binding("Caption"));
                texts.Children.Add(caption);

                return grid;
            }

            public static Control BuildRowsPanel()
            {
                var panel = new StackPanel();
                // Spacing is set at Template priority, so a local value set later on the panel
                // overrides this default.
                panel.SetValue(StackPanel.SpacingProperty, 8d, BindingPriority.Template);
                return panel;
            }
        }
    }
}
