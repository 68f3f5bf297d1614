/*
 * The rail's items panel: the places stacked down the rail's middle, a small gap between them.
 */
using Avalonia.Controls;
using Avalonia.Layout;

namespace Qualelia.App.Controls;

/// <summary>The places of the rail, one under another and centred in its width.</summary>
internal sealed class RailPanel : StackPanel
{
    public RailPanel()
    {
        Spacing = 4;
        HorizontalAlignment = HorizontalAlignment.Center;
    }
}
