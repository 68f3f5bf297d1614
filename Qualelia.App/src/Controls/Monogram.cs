/*
 * Draws the square tile for one stored item, in one of three ways tried in order: a known
 * service's brand geometry on its brand colour, a platform outline icon stroked on the item's hue,
 * or the initials or the title's first letter on that hue. The hue comes only from the id's bytes,
 * so an item keeps its colour across runs and machines. Corner radii, colours, fonts and glyphs
 * are all looked up as resources at render time. The control always measures as a Size×Size
 * square.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Media;

namespace Qualelia.App.Controls;

/// <summary>
/// The item monogram: a rounded initial on one of seven muted hues, the same on every platform
/// by construction. The hue is a total function of the id (see <see cref="Hue"/>).
/// </summary>
internal sealed class Monogram : Control
{
    /// <summary>
    /// Hue returns values from 1 to this count, one per KpMonogram resource.
    /// </summary>
    internal const int Hues = 7;

    /// <summary>
    /// From 40 device-independent pixels the tile takes the large radius.
    /// </summary>
    private const double _largeFrom = 40;

    /// <summary>The grid the d-marks are authored on, in device-independent pixels (24×24).</summary>
    private const double _grid = 24;

    /// <summary>The mark's share of the tile.</summary>
    private const double _markShare = 0.54;

    /// <summary>The platform glyph's share of the tile.</summary>
    private const double _iconShare = 0.56;

    /// <summary>The 3:1 the white or dark ink must reach over the brand.</summary>
    private const double _markContrast = 3;

    internal static readonly StyledProperty<string?> TitleProperty =
        AvaloniaProperty.Register<Monogram, string?>(nameof(Title));

    internal static readonly StyledProperty<string?> InitialsProperty =
        AvaloniaProperty.Register<Monogram, string?>(nameof(Initials));

    internal static readonly StyledProperty<Guid> IdProperty =
        AvaloniaProperty.Register<Monogram, Guid>(nameof(Id));

    /// <summary>
    /// The glyph the tile carries instead: the brand geometry on the known services, an outline
    /// icon on the platforms. Null keeps <see cref="Title"/>'s initial.
    /// </summary>
    internal static readonly StyledProperty<ItemMark?> MarkProperty =
        AvaloniaProperty.Register<Monogram, ItemMark?>(nameof(Mark));

    internal static readonly StyledProperty<double> SizeProperty =
        AvaloniaProperty.Register<Monogram, double>(nameof(Size), 30d);

    /// <summary>
    /// Changing any of the five properties schedules a redraw, but only Size changes the measured
    /// size.
    /// </summary>
    static Monogram()
    {
        AffectsRender<Monogram>(TitleProperty, InitialsProperty, IdProperty, MarkProperty, SizeProperty);
        AffectsMeasure<Monogram>(SizeProperty);
    }

    internal string? Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    internal string? Initials
    {
        get => GetValue(InitialsProperty);
        set => SetValue(InitialsProperty, value);
    }

    internal Guid Id
    {
        get => GetValue(IdProperty);
        set => SetValue(IdProperty, value);
    }

    internal ItemMark? Mark
    {
        get => GetValue(MarkProperty);
        set => SetValue(MarkProperty, value);
    }

    internal double Size
    {
        get => GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }

    /// <summary>
    /// The first letter or digit of the title, uppercased. Iterating by text element keeps a
    /// surrogate pair whole; the empty string stands in for a title with no letter in it.
    /// </summary>
    internal static string Letter(string? title)
    {
        // A null title is treated as empty, so the loop does not run and the method returns the
        // empty string.
        TextElementEnumerator elements = StringInfo.GetTextElementEnumerator(title ?? string.Empty);
        while (elements.MoveNext())
        {
            string element = elements.GetTextElement();
            // Only the first char of each element is tested, and elements before it are skipped.
            // For example, "  42 apples" gives "4" and "-x" gives "X".
            if (char.IsLetterOrDigit(element, 0))
            {
                return element.ToUpper(CultureInfo.CurrentCulture);
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// The total function of the id: a multiply-by-31 hash over the sixteen stored bytes mod 7,
    /// +1, so the hue resource is <c>KpMonogram</c> followed by it. Computed from the bytes
    /// rather than the Guid's hash code, which .NET randomizes per process.
    /// </summary>
    internal static int Hue(Guid id)
    {
        // The uint arithmetic wraps past 2^32 in the default unchecked context, so any Guid gives
        // a defined result.
        var hash = 0u;
        foreach (var value in id.ToByteArray())
        {
            hash = hash * 31u + value;
        }

        // The result is always 1 to 7. For example, a final hash of 100 gives 100 % 7 = 2, then 3,
        // which selects "KpMonogram3".
        return (int)(hash % Hues) + 1;
    }

    /// <summary>
    /// The available size is ignored, so the parent always gets a Size×Size request. If Bounds come
    /// out larger, Render centres the tile in them.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize) => new(Size, Size);

    public override void Render(DrawingContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        // Sizes of 40 and above take the large radius and anything below takes the normal one, so
        // the default of 30 uses KpRadiusTile. Only the top-left corner value is used, for all
        // four corners.
        var radius = (CornerRadius)this.FindResource(
            Size >= _largeFrom ? "KpRadiusLargeTile" : "KpRadiusTile")!;
        var tile = new Rect(
            (Bounds.Width - Size) / 2, (Bounds.Height - Size) / 2, Size, Size);
        var brush = Brush("KpMonogram" + Hue(Id).ToString(CultureInfo.InvariantCulture));

        // The known services bring their brand geometry on the brand ground.
        if (Mark?.Service is { } service
            && this.TryFindResource("Service." + service, out var found)
            && found is Geometry outline
            && this.TryFindResource("ServiceColor." + service, out var rawColor)
            && rawColor is Color brand)
        {
            // This returns before the hue tile is drawn, so the brand ground replaces the hue
            // instead of painting over it.
            DrawService(context, tile, radius.TopLeft, outline, brand);
            return;
        }

        // The tile: the hue with the token's rounded corners.
        context.DrawRectangle(brush, null, new RoundedRect(tile, radius.TopLeft));

        // A platform glyph, stroked on the hue.
        if (Mark?.Icon is { } icon
            && this.TryFindResource("Icon." + icon, out var resource)
            && resource is Geometry path)
        {
            DrawIcon(context, tile, path);
            return;
        }

        // The no-glyph fallback: the initials, or the title's first letter, on the tile.
        var initials = Initials ?? Letter(Title);
        if (initials is not { Length: > 0 })
        {
            return;
        }

        var typeface = new Typeface((FontFamily)this.FindResource("KpSans")!, FontStyle.Normal, FontWeight.Bold);
        // Two or more characters get a smaller font. At Size 30, one letter is round(12.9) = 13
        // and two are round(11.1) = 11.
        var text = new FormattedText(initials, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            typeface, Math.Round(Size * (initials.Length > 1 ? 0.37 : 0.43)), Brush("KpOnMonogram"));
        context.DrawText(text, new Point(
            tile.X + (Size - text.Width) / 2, tile.Y + (Size - text.Height) / 2));
    }

    /// <summary>
    /// The ink a brand puts its mark in: either white or the palette's ink, whichever reaches
    /// 3:1 over it; null when neither passes and the ground supplies the ink instead.
    /// </summary>
    internal static Color? InkOn(Color brand)
    {
        // White is tried first, so it wins whenever both inks would reach 3:1.
        if (AccentPalette.Contrast(Colors.White, brand) >= _markContrast)
            return Colors.White;
        if (AccentPalette.Contrast(AccentPalette.Ink, brand) >= _markContrast)
            return AccentPalette.Ink;
        return null;
    }

    /// <summary>
    /// One tile: the brand ground, then the geometry centred in its ink, mapped from its 24-unit
    /// grid to the mark's share of the tile. A brand no ink passes on falls back to the active
    /// background and the primary text color.
    /// </summary>
    private void DrawService(DrawingContext context, Rect tile, double radius, Geometry glyph, Color brand)
    {
        var ink = InkOn(brand);
        // When no ink passes, the tile ground is KpBgActive instead of the brand colour. The glyph
        // is then drawn in KpTextPrimary below.
        context.DrawRectangle(ink is { } bare
            ? new SolidColorBrush(brand)
            : Brush("KpBgActive"), null, new RoundedRect(tile, radius));

        // At Size 30 the mark is 16.2 units wide, the factor is 0.675 and the mark is inset by 6.9
        // on each side.
        var side = Size * _markShare;
        var factor = side / _grid;
        var origin = new Point(tile.X + (Size - side) / 2, tile.Y + (Size - side) / 2);
        // The product applies the scale first and then the translation, so the glyph's 24-unit
        // coordinates are shrunk before being moved to the inset origin.
        using (context.PushTransform(Matrix.CreateScale(factor, factor) * Matrix.CreateTranslation(origin.X, origin.Y)))
        {
            context.DrawGeometry(ink is { } painted
                ? new SolidColorBrush(painted)
                : Brush("KpTextPrimary"), null, glyph);
        }
    }

    /// <summary>
    /// Strokes the platform glyph in the geometry's own units, so the stroke keeps its weight at
    /// every tile size.
    /// </summary>
    private void DrawIcon(DrawingContext context, Rect tile, Geometry outline)
    {
        // A 24×24 outline mapped to the icon's share of the tile, stroked with round caps and joins.
        var side = Size * _iconShare;
        var factor = side / _grid;
        var origin = new Point(tile.X + (Size - side) / 2, tile.Y + (Size - side) / 2);
        // The width is divided by the factor so it comes out as max(1.5, Size/20) on screen after
        // scaling. At Size 30 the factor is 0.7, so 1.5/0.7 ≈ 2.14 units gives 1.5 pixels. At Size
        // 60 it gives 3 pixels.
        var pen = new Pen(Brush("KpOnMonogram"), Math.Max(1.5, Size / 20) / factor,
            lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round);
        using (context.PushTransform(Matrix.CreateScale(factor, factor) * Matrix.CreateTranslation(origin.X, origin.Y)))
        {
            context.DrawGeometry(null, pen, outline);
        }
    }

    /// <summary>A brush of the theme this tile shows in: the Kp brushes stand in the theme's dictionary.</summary>
    private IBrush? Brush(string key) => this.FindResource(ActualThemeVariant, key) as IBrush;

    /// <summary>
    /// The tile is given a NoneAutomationPeer, so the letter or glyph it draws is not offered to
    /// accessibility tools through this control.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() => new NoneAutomationPeer(this);
}
