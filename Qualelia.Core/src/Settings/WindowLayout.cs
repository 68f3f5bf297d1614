/*
 * Holds the window's saved state as an immutable record and converts it to and from the text
 * fields the settings file stores. The writing side is BoundsText, ModeText and ZoomText,
 * formatted with the invariant culture; Read is the parsing side. Read rejects the whole layout
 * only when the bounds are malformed, while mode, zoom and each table value fall back to their
 * defaults independently. Every value Read produces is bounded: positions to ±100,000, sizes to 1
 * through 100,000, zoom to 100 through 200, and table text to 512 allowed characters.
 */
using System.Globalization;

namespace Qualelia.Core.Settings;

/// <summary>
/// The window's aspects as one value — its place and size, its mode, whether its sidebar is folded
/// away, its zoom, and the table views' sorts and widths.
/// </summary>
/// <param name="X">The window's left edge.</param>
/// <param name="Y">The window's top edge.</param>
/// <param name="Width">The window's width.</param>
/// <param name="Height">The window's height.</param>
/// <param name="Mode">The window's shape.</param>
/// <param name="SidebarHidden">Whether the sidebar is folded away.</param>
/// <param name="ZoomPercent">The page's zoom, <see cref="ActualSizePercent"/> by default.</param>
/// <param name="TableSorts">The tables' recorded sorts, or null when nothing is recorded.</param>
/// <param name="TableWidths">The tables' recorded column widths, or null when nothing is recorded.</param>
public sealed record WindowLayout(
    int X, int Y, int Width, int Height, WindowMode Mode, bool SidebarHidden, int ZoomPercent = WindowLayout.ActualSizePercent,
    string? TableSorts = null, string? TableWidths = null)
{
    /// <summary>The default zoom, and a read's fallback for a missing or unreadable zoom.</summary>
    public const int ActualSizePercent = 100;

    /// <summary>The zoom's ceiling.</summary>
    public const int LargestZoomPercent = 200;

    /// <summary>The largest position or size a read accepts.</summary>
    private const int _largestSide = 100_000;

    /// <summary>The longest a sort or width value can be; a longer one is refused.</summary>
    private const int _longestTableText = 512;

    /// <summary>The place and size as the file writes them.</summary>
    internal string BoundsText => string.Create(CultureInfo.InvariantCulture, $"{X},{Y},{Width},{Height}");

    /// <summary>The mode as the file writes it.</summary>
    internal string ModeText => Mode switch
    {
        WindowMode.Maximized => "maximized",
        WindowMode.FullScreen => "fullscreen",
        _ => "normal",
    };

    /// <summary>The zoom as the file writes it.</summary>
    internal string ZoomText => string.Create(CultureInfo.InvariantCulture, $"{ZoomPercent}%");

    /// <summary>Reads the fields, or null when the bounds field is malformed.</summary>
    internal static WindowLayout? Read(string bounds, string? mode, bool sidebarHidden, string? zoom, string? tableSorts, string? tableWidths)
    {
        // For example, "10,-20,800,600" splits into four parts: 10 and -20 pass the signed
        // position check, and 800 and 600 pass the size check. "10,20,800" has too few parts and
        // "10,20,0,600" has a zero width, so both return null.
        var parts = bounds.Split(',');
        // Positions are widened to long before Math.Abs, so "-2147483648" is rejected as out of
        // bounds instead of overflowing. Sizes are parsed with no number styles, so "+800", " 800"
        // and "-800" all fail.
        if (parts.Length != 4 || !TryReadPosition(parts[0], out var x) || !TryReadPosition(parts[1], out var y) || !TryReadSide(parts[2], out var width) || !TryReadSide(parts[3], out var height))
            return null;
        // Zoom is clamped rather than rejected: "50%" reads as 100, "350" as 200 and "abc" as 100.
        // A table value such as "name:asc;size" is kept, while one with uppercase letters or
        // spaces becomes null as a whole.
        return new WindowLayout(x, y, width, height, ModeOf(mode), sidebarHidden, ZoomOf(zoom), TableText(tableSorts), TableText(tableWidths));
    }

    /// <summary>A table value of lowercase letters, digits and the separators, within the length bound; anything else reads as nothing recorded.</summary>
    private static string? TableText(string? text) =>
        text is not { Length: > 0 and <= _longestTableText } ? null
        : text.All(c => char.IsAsciiLetterLower(c) || char.IsAsciiDigit(c) || (c is ',' or '-' or ':' or ';'))
            ? text : null;

    /// <summary>The zoom read with an optional trailing percent sign, clamped to its range; unreadable text reads as the default.</summary>
    private static int ZoomOf(string? text) => int.TryParse(text?.TrimEnd('%'), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var zoom)
        ? Math.Clamp(zoom, ActualSizePercent, LargestZoomPercent) : ActualSizePercent;

    /// <summary>Any unknown or missing value reads as the normal mode.</summary>
    private static WindowMode ModeOf(string? text) => text switch
    {
        "maximized" => WindowMode.Maximized,
        "fullscreen" => WindowMode.FullScreen,
        _ => WindowMode.Normal,
    };

    /// <summary>A signed position within the bound.</summary>
    private static bool TryReadPosition(string text, out int value) =>
        int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value) && Math.Abs((long)value) <= _largestSide;

    /// <summary>No sign — a negative size has no use and is rejected.</summary>
    private static bool TryReadSide(string text, out int value) =>
        int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value) && value is > 0 and <= _largestSide;
}
