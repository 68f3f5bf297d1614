/*
 * A list beside its detail: the first child is the list, ListWidth wide, the second the detail in
 * the rest. When the panel is narrower than ListWidth + DetailLeast only one shows: the detail
 * while ShowsDetail is set (ShowsBack then says a Back button is wanted), else the list.
 */
using Avalonia;
using Avalonia.Controls;

namespace Qualelia.App.Controls;

/// <summary>The list and detail split of the list screens.</summary>
internal sealed class ListDetail : Panel
{
    internal static readonly StyledProperty<bool> ShowsDetailProperty =
        AvaloniaProperty.Register<ListDetail, bool>(nameof(ShowsDetail));

    internal static readonly DirectProperty<ListDetail, bool> ShowsBackProperty =
        AvaloniaProperty.RegisterDirect<ListDetail, bool>(nameof(ShowsBack), split => split.ShowsBack);

    private bool _showsBack;

    static ListDetail() => AffectsArrange<ListDetail>(ShowsDetailProperty);

    internal bool ShowsDetail
    {
        get => GetValue(ShowsDetailProperty);
        set => SetValue(ShowsDetailProperty, value);
    }

    /// <summary>Whether only the detail shows, so it needs a way back to the list.</summary>
    internal bool ShowsBack
    {
        get => _showsBack;
        private set => SetAndRaise(ShowsBackProperty, ref _showsBack, value);
    }

    internal int ListWidth { get; set; } = 300;

    internal int DetailLeast { get; set; } = 360;

    private bool Narrow(double width) => width < ListWidth + DetailLeast;

    protected override Size MeasureOverride(Size availableSize)
    {
        var narrow = Narrow(availableSize.Width);
        for (var i = 0; i < Children.Count; i++)
        {
            var width = narrow ? availableSize.Width : i == 0 ? ListWidth : Math.Max(0, availableSize.Width - ListWidth);
            Children[i].Measure(new Size(width, availableSize.Height));
        }
        return availableSize.Width is double.PositiveInfinity || availableSize.Height is double.PositiveInfinity
            ? new Size(ListWidth + DetailLeast, Children.Count > 0 ? Children.Max(child => child.DesiredSize.Height) : 0)
            : availableSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var narrow = Narrow(finalSize.Width);
        ShowsBack = narrow && ShowsDetail;
        for (var i = 0; i < Children.Count; i++)
        {
            var child = Children[i];
            if (narrow)
            {
                child.IsVisible = i == (ShowsDetail ? 1 : 0);
                child.Arrange(new Rect(finalSize));
            }
            else
            {
                child.IsVisible = i < 2;
                child.Arrange(i == 0 ? new Rect(0, 0, ListWidth, finalSize.Height)
                    : new Rect(ListWidth, 0, Math.Max(0, finalSize.Width - ListWidth), finalSize.Height));
            }
        }
        return finalSize;
    }
}
