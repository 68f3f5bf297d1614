/*
 * Draws a stroked icon geometry taken from Data, or from the resource named by Icon. The glyph is
 * centred in the control's bounds and scaled from a 24-unit grid to Size. The pen is scaled back
 * so the stroke keeps StrokeThickness on screen. Only the icon name decides whether the glyph
 * mirrors in a right-to-left layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;

namespace Qualelia.App.Controls;

/// <summary>
/// <para>A Lucide-style 24×24 glyph: a stroked path with round caps and joins and no fill,
/// scaled to <see cref="Size"/>.</para>
///
/// <para>Named icons are looked up at render time as keyed geometries in the resources
/// (<c>Icon.&lt;name&gt;</c>). Setting <see cref="Data"/> skips that lookup.</para>
/// </summary>
internal sealed class KpIcon : Control
{
    /// <summary>The span of the local coordinate system; <see cref="Size"/> is the output size.</summary>
    private const double _grid = 24;

    internal static readonly StyledProperty<Geometry?> DataProperty =
        AvaloniaProperty.Register<KpIcon, Geometry?>(nameof(Data));

    /// <summary>
    /// A named icon. It is looked up at render time in the resources, which hold one
    /// geometry per icon under the key <c>Icon.&lt;name&gt;</c>.
    /// </summary>
    internal static readonly StyledProperty<string?> IconProperty =
        AvaloniaProperty.Register<KpIcon, string?>(nameof(Icon));

    /// <summary>Output in DIPs. The local viewbox is a constant 24.</summary>
    internal static readonly StyledProperty<double> SizeProperty =
        AvaloniaProperty.Register<KpIcon, double>(nameof(Size), 16);

    /// <summary>Output stroke weight in DIPs.</summary>
    internal static readonly StyledProperty<double> StrokeThicknessProperty =
        AvaloniaProperty.Register<KpIcon, double>(nameof(StrokeThickness), 1.5);

    /// <summary>
    /// Shares the text foreground property, so the icon can take the same brush as the surrounding
    /// text.
    /// </summary>
    internal static readonly StyledProperty<IBrush?> ForegroundProperty =
        TextElement.ForegroundProperty.AddOwner<KpIcon>();

    static KpIcon()
    {
        // Size changes both measure and render; the other properties only redraw.
        AffectsRender<KpIcon>(DataProperty, IconProperty, SizeProperty, StrokeThicknessProperty, ForegroundProperty);
        AffectsMeasure<KpIcon>(SizeProperty);
        // The mirroring choice depends on Icon, so it is recomputed whenever the name changes. A
        // glyph given only through Data, with no Icon, is never mirrored.
        IconProperty.Changed.AddClassHandler<KpIcon>((icon, _) => icon.InvalidateMirrorTransform());
    }

    internal Geometry? Data { get => GetValue(DataProperty); set => SetValue(DataProperty, value); }
    internal string? Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }
    internal double Size { get => GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
    internal double StrokeThickness { get => GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }
    internal IBrush? Foreground { get => GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }

    // The directional glyphs listed here follow the flow direction and mirror in a
    // right-to-left layout. Every other glyph keeps its drawing in both directions.
    protected override bool BypassFlowDirectionPolicies => Icon switch
    {
        "chevron-left" or "folder-input" or "chevron-right"
            or "external-link" or "arrow-left" or "panel-left" or "file-input"
            or "arrow-right" or "log-out" => false,
        _ => true,
    };

    /// <summary>
    /// The available size is ignored, so the control always asks for a square of Size by Size.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize) => new(Size, Size);

    public override void Render(DrawingContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        // Data wins over Icon. Without a geometry, a brush or a positive Size nothing is drawn,
        // which also keeps the scale below from being zero.
        if ((Data ?? Named()) is not { } data || Foreground is not { } brush || Size <= 0)
        {
            return;
        }

        // The glyph is drawn on the 24px grid and scaled. The pen is divided by the same
        // scale, so the stroke keeps its output thickness.
        var scale = Size / _grid;
        // Centres the square when the arranged bounds are larger than Size. Example: 20 by 20
        // bounds with Size 16 give an offset of 2, 2.
        var origin = new Point((Bounds.Width - Size) / 2, (Bounds.Height - Size) / 2);
        // Example: Size 16 gives a scale of 16/24 ≈ 0.667, so a stroke of 1.5 becomes 2.25 grid
        // units and 1.5 DIPs after scaling.
        var pen = new Pen(brush, StrokeThickness / scale, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round);
        // The scale is applied before the translation, so the centring offset is in output DIPs
        // rather than grid units.
        using var _ = context.PushTransform(
            Matrix.CreateScale(scale, scale) * Matrix.CreateTranslation(origin.X, origin.Y));
        context.DrawGeometry(null, pen, data);
    }

    /// <summary>
    /// The lookup runs on every render and searches the resources visible from this control. A
    /// missing key, or a resource that is not a Geometry, gives null, and nothing is drawn.
    /// </summary>
    private Geometry? Named() =>
        Icon is { Length: > 0 } name
        && this.TryFindResource($"Icon.{name}", out var resource)
            ? resource as Geometry
            : null;
}
