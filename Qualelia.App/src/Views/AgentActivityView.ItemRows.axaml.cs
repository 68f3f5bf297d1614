/*
 * Builds item layouts for the activity view in code, as control trees whose bindings resolve
 * against the DataContext of the item each one shows. The kind row and checkbox bind only to their
 * item's properties. The found tool row also reaches past its item to the enclosing ItemsControl
 * for the connect command. BuildKindRow is an instance method because it looks up the menu item
 * theme through this view's resources.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Qualelia.App.Controls;
using Qualelia.App.Resources;

namespace Qualelia.App.Views;

internal sealed partial class AgentActivityView : UserControl
{
    // Kind row: a label in the shared "Kind" column, then a chooser button whose
    // menu lists the item's choices and shows the current one beside a chevron.
    private Control BuildKindRow()
    {
        var grid = new Grid { ColumnSpacing = 12 };
        // The shared size group lines up label widths across all kind rows, but only when an
        // ancestor sets Grid.IsSharedSizeScope.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "Kind" });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var label = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        label.Classes.Add("size-13");
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        grid.Children.Add(label);

        var menu = new ButtonMenu { Placement = PlacementMode.BottomEdgeAlignedLeft };
        menu.Bind(MenuFlyout.ItemsSourceProperty, new Binding("Choices"));
        // The "as" cast leaves the theme null, and so the default containers, when the resource is
        // missing or is not a ControlTheme.
        menu.ItemContainerTheme = this.FindResource("RuleChoiceItem") as ControlTheme;

        var chooser = new Button
        {
            Name = "KindAsks",
            MinWidth = 200,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Flyout = menu,
        };
        Grid.SetColumn(chooser, 1);
        // The button's visible content is the current choice, so the label supplies its accessible
        // name instead.
        chooser.Bind(AutomationProperties.NameProperty, new Binding("Label"));

        // With "*,Auto" the selected text takes the stretched width and the chevron sits at the
        // right edge.
        var content = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 8 };
        var selected = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        selected.Bind(TextBlock.TextProperty, new Binding("SelectedLabel"));
        content.Children.Add(selected);
        var chevron = new KpIcon { Icon = "chevron-down", Size = 14 };
        Grid.SetColumn(chevron, 1);
        content.Children.Add(chevron);
        chooser.Content = content;

        grid.Children.Add(chooser);
        return grid;
    }

    private static Control BuildGroupedRowsPanel() => new GroupedRows();

    // Found tool row: the connect action runs the owning list's command with the row item.
    private static Control BuildFoundToolRow()
    {
        var row = new FieldRow();
        row.Bind(FieldRow.LabelProperty, new Binding("Title"));

        var connect = new Button { Name = "ConnectFoundTool", Content = Strings.ConnectLabel };
        connect.Classes.Add("sm");
        connect.Bind(Visual.IsVisibleProperty, new Binding("OffersConnect"));
        // The row's own DataContext is the item, so the command is read from the nearest
        // ItemsControl ancestor's DataContext.
        connect.Bind(Button.CommandProperty, new Binding("DataContext.ConnectFoundToolCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) },
        });
        // A path-less binding passes the row's DataContext, the item itself, as the parameter.
        connect.Bind(Button.CommandParameterProperty, new Binding());
        connect.Bind(AutomationProperties.NameProperty, new Binding("ConnectLabel"));
        row.Actions = connect;

        var detail = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        detail.Classes.Add("size-13");
        detail.Classes.Add("secondary");
        detail.Bind(TextBlock.TextProperty, new Binding("Status"));
        detail.Bind(ToolTip.TipProperty, new Binding("StatusDetail"));
        row.Content = detail;

        return row;
    }

    private static Control BuildOptionCheckBox()
    {
        var check = new CheckBox();
        check.Bind(ContentControl.ContentProperty, new Binding("Label"));
        // ToggleButton.IsChecked binds two-way by default, so clicking writes back to the item's
        // IsChecked.
        check.Bind(ToggleButton.IsCheckedProperty, new Binding("IsChecked"));
        return check;
    }
}
