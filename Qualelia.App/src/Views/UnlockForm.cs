/*
 * Builds, in code, a two-column row whose name text and badge visibility come from bindings
 * resolved against whatever data context the row receives.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Qualelia.App.Resources;

#nullable disable
namespace Qualelia.App.Views
{
    internal sealed partial class UnlockForm : UserControl
    {
        internal static Control BuildEntryRow()
        {
            // The star column takes the width left after the Auto column sizes to the badge, so a
            // long name gets trimmed instead of pushing the badge out.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                ColumnSpacing = 8.0
            };

            // No column is set here, so the name stays in column 0.
            var nameText = new TextBlock();
            grid.Children.Add(nameText);
            nameText.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
            nameText.TextTrimming = TextTrimming.CharacterEllipsis;
            nameText.Bind(ToolTip.TipProperty, new Binding("DisplayName"));
            nameText.VerticalAlignment = VerticalAlignment.Center;

            var chip = new Border();
            grid.Children.Add(chip);
            Grid.SetColumn(chip, 1);
            chip.Classes.Add("chip");
            chip.Bind(Visual.IsVisibleProperty, new Binding("IsDamaged"));
            chip.Child = new TextBlock { Text = Strings.Damaged };

            return grid;
        }
    }
}
