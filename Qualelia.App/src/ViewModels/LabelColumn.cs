/*
 * Holds a shared label column width that stays between 80 and 260 whatever value is written to it.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Qualelia.App.ViewModels;

// Width of the label column.
internal sealed partial class LabelColumn : ObservableObject
{
    internal const double Default = 130;

    [ObservableProperty]
    internal partial double Width { get; set; } = Default;

    // Clamp here so every writer of Width stays within range.
    partial void OnWidthChanged(double value)
    {
        var clamped = Math.Clamp(value, 80, 260);
        if (clamped != value)
        {
            // Writing Width again re-enters this handler with an in-range value, which then stops;
            // for example, 300 becomes 260.
            Width = clamped;
        }
    }
}
