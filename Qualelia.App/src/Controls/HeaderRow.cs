/*
 * Lays out a heading and one trailing child either on one line or stacked, depending on whether
 * the heading's desired width fits beside the trailing child. Measure reports the size of the
 * chosen layout. Arrange repeats the same test against the final width, so it can choose
 * differently when the panel is given a width other than the measured one.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace Qualelia.App.Controls;

/// <summary>
/// The title row of a sheet, dialog or pane. The first child is the heading on the left.
/// The second child is whatever goes with it, such as buttons or a picker, on the right.
/// If the two do not fit side by side, the second child moves below the heading.
///
/// Side by side, ArrangeOverride pins the trailing child to the right edge at the vertical
/// alignment it asks for. Stacked, the trailing child stays right-aligned below the
/// heading, with <see cref="Spacing"/> between them. With fewer than two children nothing
/// is laid out.
/// </summary>
internal sealed class HeaderRow : Panel
{
    internal static readonly StyledProperty<double> SpacingProperty =
        AvaloniaProperty.Register<HeaderRow, double>(nameof(Spacing), 16);

    static HeaderRow() => AffectsMeasure<HeaderRow>(SpacingProperty);

    internal double Spacing { get => GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }

    protected override Size MeasureOverride(Size availableSize)
    {
        if (Parts() is not var (title, trailing))
        {
            return default;
        }

        // The trailing child is measured first because its width decides the room left for the
        // heading. Example: width 400, a trailing child 120 wide and Spacing 16 leave 264. A
        // 200-wide heading fits, and the row asks for 336 at the taller height. A 300-wide heading
        // stacks, at heading height plus 16 plus trailing height.
        trailing.Measure(availableSize);
        var available = availableSize.Width - trailing.DesiredSize.Width - Spacing;

        // The heading is measured at the full width, not the leftover, so its desired width is not
        // cut down before the fit test. Math.Max keeps a negative width out of Measure. An
        // infinite width leaves infinite room, so an unconstrained row never stacks.
        title.Measure(availableSize.WithWidth(Math.Max(0, availableSize.Width)));
        if (title.DesiredSize.Width <= available)
        {
            return new Size(
                title.DesiredSize.Width + Spacing + trailing.DesiredSize.Width,
                Math.Max(title.DesiredSize.Height, trailing.DesiredSize.Height));
        }

        return new Size(
            Math.Max(title.DesiredSize.Width, trailing.DesiredSize.Width),
            title.DesiredSize.Height + Spacing + trailing.DesiredSize.Height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        if (Parts() is not var (title, trailing))
        {
            return finalSize;
        }

        var available = finalSize.Width - trailing.DesiredSize.Width - Spacing;
        if (title.DesiredSize.Width <= available)
        {
            // Side by side, the heading gets the whole leftover width and full height, and the
            // trailing child gets exactly its desired size.
            title.Arrange(new Rect(0, 0, available, finalSize.Height));
            var top = trailing.VerticalAlignment switch
            {
                VerticalAlignment.Center => (finalSize.Height - trailing.DesiredSize.Height) / 2,
                VerticalAlignment.Bottom => finalSize.Height - trailing.DesiredSize.Height,
                _ => 0.0,
            };
            trailing.Arrange(new Rect(
                finalSize.Width - trailing.DesiredSize.Width,
                top,
                trailing.DesiredSize.Width,
                trailing.DesiredSize.Height));
        }
        else
        {
            title.Arrange(new Rect(0, 0, finalSize.Width, title.DesiredSize.Height));
            trailing.Arrange(new Rect(
                Math.Max(0, finalSize.Width - trailing.DesiredSize.Width),
                title.DesiredSize.Height + Spacing,
                trailing.DesiredSize.Width,
                trailing.DesiredSize.Height));
        }

        return finalSize;
    }

    /// <summary>
    /// Only the first two children are placed; any later child is never measured or arranged.
    /// </summary>
    private (Control Title, Control Trailing)? Parts() =>
        Children.Count < 2 ? null : (Children[0], Children[1]);
}
