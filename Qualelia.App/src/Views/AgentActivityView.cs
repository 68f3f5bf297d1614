/*
 * Builds the agent list page's controls in code: one factory makes an agent row, one makes an
 * activity line, and one makes the panel that stacks the activity lines. The builders set no data
 * themselves. Every text, visibility and class flag comes from bindings that resolve against the
 * DataContext each built control receives. The item must therefore expose StatusDetail, Initials,
 * Title, Named, HasNamed, IsLive, Status, Label and Detail. Each call returns a fresh
 * control tree, so one builder can serve every item.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Qualelia.App.Controls;

namespace Qualelia.App.Views;

/// <summary>
/// "Agents" list-page content. Columns: name (status detail hovers as a
/// tooltip) / recent attribution (one line under the name).
/// </summary>
internal sealed partial class AgentActivityView : UserControl
{
    /// <summary>
    /// Agent row: initial tile, name with its caption, and a status dot
    /// followed by the recent attribution line.
    /// </summary>
    internal static Control BuildAgentRow()
    {
        // The Auto column sizes to the tile, and the * column gives all remaining width to the
        // name and status stack.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            ColumnSpacing = 12,
        };
        // The tooltip is bound on the row grid itself, so hovering anywhere on the row shows the
        // status detail.
        row.Bind(ToolTip.TipProperty, new Binding("StatusDetail"));

        var tile = new Border();
        row.Children.Add(tile);
        tile.Classes.Add("row-tile");
        var initial = new TextBlock();
        tile.Child = initial;
        initial.Bind(TextBlock.TextProperty, new Binding("Initials"));
        initial.HorizontalAlignment = HorizontalAlignment.Center;
        initial.VerticalAlignment = VerticalAlignment.Center;
        initial.Classes.Add("label");
        // Foreground tracks the KpTextPrimary resource as an observable, so a theme change
        // repaints the initial without rebuilding the row.
        initial.Bind(TextBlock.ForegroundProperty, initial.GetResourceObservable("KpTextPrimary"));

        var details = new StackPanel();
        row.Children.Add(details);
        // This places the stack in the * column; without it the stack would overlap the tile in
        // column 0.
        Grid.SetColumn(details, 1);
        details.Spacing = 2;
        details.VerticalAlignment = VerticalAlignment.Center;

        // Left alignment keeps the header only as wide as its content, so the caption follows the
        // name instead of sitting at the row's far edge.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 6,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        details.Children.Add(header);

        var name = new TextBlock();
        header.Children.Add(name);
        name.Classes.Add("row-title");
        name.Bind(TextBlock.TextProperty, new Binding("Title"));
        // Long names end in an ellipsis instead of wrapping.
        name.TextTrimming = TextTrimming.CharacterEllipsis;

        var caption = new TextBlock();
        header.Children.Add(caption);
        Grid.SetColumn(caption, 1);
        caption.Classes.Add("caption");
        caption.Bind(TextBlock.TextProperty, new Binding("Named"));
        // The caption hides when HasNamed is false, so its Auto column collapses to zero width.
        caption.Bind(IsVisibleProperty, new Binding("HasNamed"));
        caption.VerticalAlignment = VerticalAlignment.Center;

        var status = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            ColumnSpacing = 6,
        };
        details.Children.Add(status);

        var dot = new Border();
        status.Children.Add(dot);
        dot.Classes.Add("dot");
        // The "ok" class is added while IsLive is true and removed otherwise.
        dot.BindClass("ok", new Binding("IsLive"), null);
        dot.VerticalAlignment = VerticalAlignment.Center;

        var attribution = new TextBlock();
        status.Children.Add(attribution);
        Grid.SetColumn(attribution, 1);
        attribution.Classes.Add("caption");
        attribution.Bind(TextBlock.TextProperty, new Binding("Status"));
        attribution.TextTrimming = TextTrimming.CharacterEllipsis;
        MachineRuns.SetInText(attribution, true);

        return row;
    }

    /// <summary>
    /// Activity line: label followed by secondary detail text.
    /// </summary>
    internal static Control BuildActivityLine()
    {
        var line = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
        };

        var label = new TextBlock();
        line.Children.Add(label);
        label.Classes.Add("size-13");
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        label.TextTrimming = TextTrimming.CharacterEllipsis;
        MachineRuns.SetInText(label, true);

        var detail = new TextBlock();
        line.Children.Add(detail);
        detail.Classes.Add("size-13");
        // The detail shares the label's size class and adds "secondary" on top.
        detail.Classes.Add("secondary");
        detail.Bind(TextBlock.TextProperty, new Binding("Detail"));

        return line;
    }

    /// <summary>
    /// Items panel of the activity list.
    /// </summary>
    internal static Panel BuildActivityPanel() => new StackPanel { Spacing = 8 };
}
