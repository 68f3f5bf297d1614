/*
 * Builds, in code rather than markup, the template for one environment-variable row: a quiet
 * PressToCopy bound to the row's CopyValueCommand, with its automation id and accessible name
 * formatted from Key. Its content is a Panel whose width follows the PressToCopy's bounds. The
 * Panel holds an optional description line (link icon plus muted text) and a RevealedValue that
 * takes the EnvKeyRow itself as its source, shows the value in the monospace font and wraps it.
 * HasDescription, Description and MaskedLength are read from the DataContext of the nearest
 * FieldRow ancestor, not from the EnvKeyRow. When no such ancestor or property resolves, the
 * fallbacks hide the description line, leave its text empty and use "10" for the masked length.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Qualelia.App.Controls;
using Qualelia.App.Resources;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class EnvSetsView : UserControl
{
    // A variable row: the description (when there is one) over the revealed
    // value, the whole row pressed to copy.
    internal static readonly FuncDataTemplate<EnvKeyRow> VariableRowTemplate = new((_, _) => new PressToCopy
    {
        Classes = { "quiet" },
        RevealsOnHover = true,
        [!PressToCopy.CommandProperty] = new Binding("CopyValueCommand"),
        [ToolTip.TipProperty] = Strings.CopyTheValueTheClipboardClearsItself,
        [!AutomationProperties.AutomationIdProperty] = new Binding("Key") { StringFormat = "CopyVariable:{0}" },
        [!AutomationProperties.NameProperty] = new Binding("Key") { StringFormat = Strings.CopyValue },
        Content = new Panel
        {
            [!Layoutable.WidthProperty] = new Binding("Bounds.Width") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(PressToCopy) } },
            HorizontalAlignment = HorizontalAlignment.Right,
            Children =
            {
                new DockPanel
                {
                    // A plain Panel arranges every child over its whole area, so this line and the
                    // RevealedValue share the same space rather than stacking. Centring both
                    // vertically and aligning both right anchors them to the same right edge. The
                    // description text is not given the PressToCopy's width the way the value is,
                    // so the trailing ellipsis is what keeps it within the row.
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    // A row that carries no description hides this line.
                    [!Visual.IsVisibleProperty] = new Binding("DataContext.HasDescription")
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(FieldRow) },
                        FallbackValue = false,
                    },
                    Children =
                    {
                        new KpIcon { [DockPanel.DockProperty] = Dock.Left, Icon = "link", Size = 14, Margin = new Thickness(0, 0, 6, 0), [!KpIcon.ForegroundProperty] = new DynamicResourceExtension("KpTextMuted") },
                        // Truncate a long description instead of overgrowing
                        // the copy target.
                        new TextBlock
                        {
                            Classes = { "muted", "size-13" },
                            [!TextBlock.TextProperty] = new Binding("DataContext.Description")
                            {
                                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(FieldRow) },
                                FallbackValue = null,
                            },
                            TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis,
                        },
                    },
                },
                new RevealedValue
                {
                    [!RevealedValue.SourceProperty] = new Binding(), // the EnvKeyRow itself
                    [!RevealedValue.MaskedLengthProperty] = new Binding("DataContext.MaskedLength")
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(FieldRow) },
                        FallbackValue = "10",
                    },
                    [!Layoutable.WidthProperty] = new Binding("Bounds.Width") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(PressToCopy) } },
                    [!RevealedValue.FontFamilyProperty] = new DynamicResourceExtension("KpMono"),
                    WrapsShownValue = true,
                    HugsShownValue = true,
                    VerticalAlignment = VerticalAlignment.Center,
                    [!RevealedValue.RevealBackgroundProperty] = new DynamicResourceExtension("KpBgActive"),
                },
            },
        },
    });
}
