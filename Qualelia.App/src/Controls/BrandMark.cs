/*
 * Qualelia's mark: a rounded square in the accent colour with a keyhole cut out, drawn to the
 * control's width and kept square.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace Qualelia.App.Controls;

/// <summary>The app's mark, square, as wide as the control.</summary>
internal sealed class BrandMark : Control
{
    protected override Size MeasureOverride(Size availableSize)
    {
        var side = double.IsNaN(Width) ? Math.Min(availableSize.Width, 56) : Width;
        return new Size(side, side);
    }

    public override void Render(DrawingContext context)
    {
        var side = Math.Min(Bounds.Width, Bounds.Height);
        var brush = this.FindResource(ActualThemeVariant, "KpAccentText") as IBrush ?? Brushes.SteelBlue;
        context.DrawRectangle(brush, null, new Rect(0, 0, side, side), side / 4.5, side / 4.5);
        var hole = Brushes.White;
        context.DrawEllipse(hole, null, new Point(side / 2, side * 0.42), side * 0.13, side * 0.13);
        context.DrawRectangle(hole, null, new Rect(side * 0.455, side * 0.45, side * 0.09, side * 0.3));
    }
}
