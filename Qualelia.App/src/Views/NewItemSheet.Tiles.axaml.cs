/*
 * Builds in code the Avalonia templates for the new-item sheet and exposes each as a static field;
 * the factories run on every use, so each item gets fresh controls. Headers and tiles bind by name
 * to Title, Icon and Template on their data context. Each tile looks up to the nearest
 * ItemsControl for CreateCommand and passes its own Template as the parameter. The constructor
 * only loads the markup.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Qualelia.App.Controls;

namespace Qualelia.App.Views;

/// <summary>
/// Sheet for creating a new item; templates are shown as tiles grouped in rows.
/// </summary>
internal sealed partial class NewItemSheet : UserControl
{
    internal static readonly ITemplate<Control> FocusRingTemplate = new FuncTemplate<Control>(BuildFocusRing);

    internal static readonly IDataTemplate GroupHeaderTemplate =
        new FuncDataTemplate<object>((_, _) => BuildGroupHeader());

    /// <summary>
    /// Tiles are laid out four per row, and the grid adds rows as more tiles arrive.
    /// </summary>
    internal static readonly ITemplate<Panel?> TileGridPanelTemplate =
        new FuncTemplate<Panel?>(() => new UniformGrid { Columns = 4 });

    internal static readonly IDataTemplate TemplateTileTemplate =
        new FuncDataTemplate<object>((_, _) => BuildTemplateTile());

    internal static readonly ITemplate<Control> GroupedRowsTemplate =
        new FuncTemplate<Control>(() => new GroupedRows());

    internal static readonly ITemplate<Control> SecondGroupedRowsTemplate =
        new FuncTemplate<Control>(() => new GroupedRows());

    internal static readonly IDataTemplate SmallIconTemplate =
        new FuncDataTemplate<object>((_, _) => BuildSmallIcon());

    /// <summary>
    /// ItemsAlignment End pushes the items on each wrapped line toward the end edge rather than the
    /// start.
    /// </summary>
    internal static readonly ITemplate<Panel?> WrapPanelTemplate =
        new FuncTemplate<Panel?>(() => new WrapPanel
        {
            Orientation = Orientation.Horizontal,
            ItemsAlignment = WrapPanelItemsAlignment.End,
        });

    public NewItemSheet()
    {
        // Loads the XAML half of this partial class; named elements from the markup are not
        // available before this call.
        InitializeComponent();
    }

    private static Control BuildFocusRing()
    {
        // The margin of -4 lets the 2-pixel border sit 4 pixels outside the focused control on
        // every side, so it never covers the content.
        var ring = new Border
        {
            Margin = new Thickness(-4),
            BorderThickness = new Thickness(2),
            CornerRadius = new CornerRadius(16),
        };
        // The brush follows the KpFocusRing resource once the ring is in a tree, and it updates
        // when that resource changes, for example on a theme switch.
        ring.Bind(Border.BorderBrushProperty, ring.GetResourceObservable("KpFocusRing"));
        return ring;
    }

    private static Control BuildGroupHeader()
    {
        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
        };
        header.Children.Add(new KpIcon { Icon = "users", Size = 14 });

        var title = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // The binding resolves against the header's data context, which is the group item.
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        header.Children.Add(title);
        return header;
    }

    private static Control BuildTemplateTile()
    {
        var tile = new Button();
        tile.Classes.Add("ghost");
        tile.Classes.Add("template-tile");
        // A tile's own data context is a single template item, so the command is read from the
        // data context of the enclosing ItemsControl; without one, the button has no command.
        tile.Bind(Button.CommandProperty, new Binding("DataContext.CreateCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) },
        });
        // The command gets the item's Template value, not the tile item itself.
        tile.Bind(Button.CommandParameterProperty, new Binding("Template"));
        // The tile's content is a panel, so this name is what screen readers announce.
        tile.Bind(AutomationProperties.NameProperty, new Binding("Title"));

        var content = new StackPanel { Spacing = 8 };

        var iconBox = new Border
        {
            Width = 44,
            Height = 44,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        iconBox.Classes.Add("template-icon");
        iconBox.Bind(Border.CornerRadiusProperty, iconBox.GetResourceObservable("KpRadiusLargeTile"));

        var icon = new KpIcon
        {
            Size = 26,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        icon.Bind(KpIcon.IconProperty, new Binding("Icon"));
        iconBox.Child = icon;
        content.Children.Add(iconBox);

        var label = new TextBlock
        {
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        label.Classes.Add("label");
        label.Bind(TextBlock.TextProperty, new Binding("Title"));
        content.Children.Add(label);

        tile.Content = content;
        return tile;
    }

    private static Control BuildSmallIcon()
    {
        // Uses the same Icon binding as the tile, at the 14-pixel header size.
        var icon = new KpIcon { Size = 14 };
        icon.Bind(KpIcon.IconProperty, new Binding("Icon"));
        return icon;
    }
}
