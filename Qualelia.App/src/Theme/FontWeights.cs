/*
 * Resolves the theme's two font families from the resources into glyph typefaces at every weight
 * its styling uses. It returns only what the font manager could actually supply.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Fonts;

namespace Qualelia.App.Theme;

/// <summary>
/// The theme's two type families, resolved to glyph typefaces at the weights its styling uses.
/// </summary>
internal static class FontWeights
{
    static readonly string[] _faces = ["KpSans", "KpMono"];

    static readonly FontWeight[] _weights =
    [FontWeight.Thin, FontWeight.ExtraLight, FontWeight.Light, FontWeight.Normal, FontWeight.Medium,
        FontWeight.Bold, FontWeight.SemiBold];

    /// <summary>
    /// Looks each family up in the resources and resolves it, upright, at each of the weights,
    /// returning every glyph typeface the font manager could provide.
    /// </summary>
    internal static IReadOnlyList<GlyphTypeface> Pin(IResourceHost resources, FontManager fonts)
    {
        ArgumentNullException.ThrowIfNull(resources);
        ArgumentNullException.ThrowIfNull(fonts);
        var faces = new List<GlyphTypeface>();
        foreach (string name in _faces)
        {
            // A name that is missing from the resources, or bound to something other than a
            // FontFamily, is skipped without error, so the result can be empty.
            if (resources.TryFindResource(name, out object? resource) && resource is FontFamily family)
                foreach (FontWeight weight in _weights)
                    if (fonts.TryGetGlyphTypeface(new Typeface(family, FontStyle.Normal, weight), out GlyphTypeface? glyphs))
                        faces.Add(glyphs);
        }
        return faces;
    }
}
