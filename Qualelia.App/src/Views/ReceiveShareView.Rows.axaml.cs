/*
 * Builds parts of the receive view in code: a row container, a labelled row for the received
 * value, and a text that shows only the label. Every binding resolves against the data context,
 * a ReceivedFieldRow. The row's content is a press-to-copy button that runs
 * its CopyCommand. Inside it, IsProtected picks one of two views of the value: plain selectable
 * text or a masked reveal control.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Qualelia.App.Controls;
using Qualelia.App.Resources;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class ReceiveShareView : UserControl
{
    private static GroupedRows BuildRowsPanel()
    {
        return new GroupedRows();
    }

    private static FieldRow BuildReceivedRow(INameScope scope)
    {
        var fieldRow = new FieldRow();
        fieldRow.Classes.Add("item-field");
        fieldRow.ActionsFirst = true;
        fieldRow.Bind(FieldRow.LabelProperty, new Binding(nameof(ReceivedFieldRow.Label)));

        var pressToCopy = new PressToCopy();
        fieldRow.Content = pressToCopy;
        pressToCopy.Name = "CopyReceived";
        // The button's name and its scope entry use the same string, so lookups through the scope
        // find it; the names are fixed, so two rows built into one scope would share them.
        scope.Register("CopyReceived", pressToCopy);
        pressToCopy.Classes.Add("quiet");
        // Hover reveal follows the same IsProtected flag that swaps the two children below.
        pressToCopy.Bind(PressToCopy.RevealsOnHoverProperty, new Binding(nameof(ReceivedFieldRow.IsProtected)));
        pressToCopy.Bind(Button.CommandProperty, new Binding(nameof(ReceivedFieldRow.CopyCommand)));
        pressToCopy.Bind(PressToCopy.SelectionLabelProperty, new Binding(nameof(ReceivedFieldRow.Label)));
        ToolTip.SetTip(pressToCopy, Strings.CopyTheValueTheClipboardClearsItself);
        pressToCopy.Bind(AutomationProperties.NameProperty, new Binding(nameof(ReceivedFieldRow.Label))
        {
            StringFormat = Strings.CopyValue
        });

        // A Panel places both children in the same cell; their opposite visibility bindings keep
        // only one on screen.
        var panel = new Panel();
        pressToCopy.Content = panel;

        var selectableTextBlock = new SelectableTextBlock();
        panel.Children.Add(selectableTextBlock);
        selectableTextBlock.Classes.Add("value");
        selectableTextBlock.Focusable = true;
        selectableTextBlock.TextWrapping = TextWrapping.Wrap;
        // The leading "!" negates IsProtected, so the plain text shows only when the value cannot be
        // revealed.
        selectableTextBlock.Bind(Visual.IsVisibleProperty, new Binding("!" + nameof(ReceivedFieldRow.IsProtected)));
        selectableTextBlock.Bind(TextBlock.TextProperty, new Binding(nameof(ReceivedFieldRow.Shown)));

        var revealedValue = new RevealedValue();
        panel.Children.Add(revealedValue);
        revealedValue.Name = "ReceivedSecret";
        scope.Register("ReceivedSecret", revealedValue);
        revealedValue.Bind(Visual.IsVisibleProperty, new Binding(nameof(ReceivedFieldRow.IsProtected)));
        // An empty path binds the whole data context as Source, not a single property.
        revealedValue.Bind(RevealedValue.SourceProperty, new Binding());
        revealedValue.Bind(RevealedValue.MaskedLengthProperty, new Binding(nameof(ReceivedFieldRow.MaskedLength)));
        revealedValue.Bind(AutomationProperties.NameProperty, new Binding(nameof(ReceivedFieldRow.Label)));
        revealedValue.Bind(RevealedValue.FontFamilyProperty, new DynamicResourceExtension("KpMono"));
        revealedValue.Bind(RevealedValue.ForegroundProperty, new DynamicResourceExtension("KpTextPrimary"));
        // Width follows the Bounds of the nearest enclosing PressToCopy so a wrapped, shown value
        // fits the button; ClipToBounds then cuts anything larger.
        revealedValue.Bind(Layoutable.WidthProperty, new Binding("Bounds")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(PressToCopy)
            }
        });
        revealedValue.WrapsShownValue = true;
        revealedValue.HorizontalAlignment = HorizontalAlignment.Left;
        revealedValue.VerticalAlignment = VerticalAlignment.Center;
        revealedValue.ClipToBounds = true;

        return fieldRow;
    }

    private static TextBlock BuildLabelText()
    {
        var textBlock = new TextBlock();
        // Binds the label only, never the received value.
        textBlock.Bind(TextBlock.TextProperty, new Binding(nameof(ReceivedFieldRow.Label)));
        return textBlock;
    }
}
