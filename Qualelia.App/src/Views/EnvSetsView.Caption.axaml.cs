/*
 * Code-behind for the environment-set view: the constructor loads the markup, and two static
 * factories build a wrapping, bound caption text block and a fresh GroupedRows panel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Qualelia.App.Controls;

namespace Qualelia.App.Views;

internal sealed partial class EnvSetsView : UserControl
{
    public EnvSetsView()
    {
        InitializeComponent();
    }

    // Wrapped caption line shown beneath an entry in the set templates.
    private static TextBlock CreateCaption(IBinding textBinding)
    {
        var caption = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 4)
        };
        // The "caption" class lets styles target these text blocks.
        caption.Classes.Add("caption");
        // Binding rather than assigning the text keeps the caption in step with its data source.
        caption.Bind(TextBlock.TextProperty, textBinding);
        return caption;
    }

    // Panel that lays out the rows of a set as groups.
    private static GroupedRows CreateGroupedRows()
    {
        // Each call returns a new panel, so no instance is shared between items.
        return new GroupedRows();
    }
}
