/*
 * The edit sheet's own pieces that EditItemSheet.Form builds with: its styles (the backdrop over the
 * items screen, the sheet, the notes, the grouped rows and their dividers), the lines of a save, the
 * custom fields' panel and row (EditItemSheet.FieldRow, each row in a name scope of its own), and the tags'
 * wrapping panel and chip (EditItemSheet.Tags).
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Qualelia.App.Controls;

namespace Qualelia.App.Views;

internal sealed partial class EditItemSheet
{
    private static Styles LoadSheetStyles() =>
    [
        new Style(s => s.OfType<Border>().Class("backdrop"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new DynamicResourceExtension("KpBackdrop")) },
        },
        new Style(s => s.OfType<Border>().Class("item-sheet"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("KpBgCard")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("KpBorderDefault")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(8)),
                new Setter(Decorator.PaddingProperty, new Thickness(20)),
            },
        },
        new Style(s => s.OfType<Border>().Class("note"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("KpBgPanel")),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(6)),
                new Setter(Decorator.PaddingProperty, new Thickness(10)),
            },
        },
        new Style(s => s.OfType<Border>().Class("group"))
        {
            Setters =
            {
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("KpBorderSubtle")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(8)),
            },
        },
        new Style(s => s.OfType<Border>().Class("divider"))
        {
            Setters =
            {
                new Setter(Layoutable.HeightProperty, 1d),
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("KpBorderSubtle")),
            },
        },
    ];

    /// <summary>One line a save reported.</summary>
    private static Control BuildSaveLine()
    {
        var line = new TextBlock { Classes = { "caption" }, TextWrapping = TextWrapping.Wrap };
        line.Bind(TextBlock.TextProperty, new Binding());
        return line;
    }

    private static Panel BuildFieldsPanel() => new GroupedRows();

    /// <summary>A custom field's row, its names in a scope of its own so every row can use them.</summary>
    private static Control BuildEditedField()
    {
        var scope = new NameScope();
        var row = BuildEditedFieldRow(scope);
        NameScope.SetNameScope(row, scope);
        scope.Complete();
        return row;
    }

    private static Panel BuildTagsPanel() => (Panel)TagTemplates.BuildTagsPanel(null!);

    private static Control BuildTagChip() => (Control)TagTemplates.BuildTagChip(null!);
}
