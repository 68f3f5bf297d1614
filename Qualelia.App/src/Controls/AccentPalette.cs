/*
 * The accent colours' arithmetic: the WCAG contrast ratio between two colours, and the dark ink
 * a mark takes where white would not stand out from its colour.
 */
using Avalonia.Media;

namespace Qualelia.App.Controls;

/// <summary>Contrast between colours, and the dark ink for light marks.</summary>
internal static class AccentPalette
{
    /// <summary>The ink for marks on light colours: near black.</summary>
    internal static Color Ink { get; } = Color.FromRgb(0x1A, 0x1A, 0x1F);

    /// <summary>The WCAG 2 contrast ratio of two colours, from 1 to 21.</summary>
    internal static double Contrast(Color a, Color b)
    {
        double one = Luminance(a), two = Luminance(b);
        return (Math.Max(one, two) + 0.05) / (Math.Min(one, two) + 0.05);
    }

    private static double Luminance(Color color) =>
        0.2126 * Linear(color.R) + 0.7152 * Linear(color.G) + 0.0722 * Linear(color.B);

    private static double Linear(byte channel)
    {
        var c = channel / 255.0;
        return c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
    }
}
