/*
 * Fits a request prompt to the screen and opens web addresses for it. PromptFrame measures its
 * card at unbounded size and limits the room by both the screen area and the space offered. It
 * then applies the smaller of the interface zoom and the fit ratio as a layout scale, and Hold
 * freezes that scale. PlatformWebLauncher uses the platform opener when one exists and otherwise
 * the window's launcher.
 */
namespace Qualelia.App.Views;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Qualelia.App.Controls;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.Core;
using System;
using System.Threading.Tasks;

/// <param name="top">The window whose launcher opens an address when no
/// platform opener is available.</param>
internal sealed class PlatformWebLauncher(TopLevel top) : IWebLauncher
{
    /// <summary>
    /// May be null, and then every address goes to the window's launcher instead.
    /// </summary>
    private readonly OpenerProcess _opener = OpenerProcess.ForCurrentPlatform();

    public Task<bool> OpenAsync(Uri address) =>
        _opener?.OpenAsync(address) ?? top.Launcher.LaunchUriAsync(address);
}

/// <summary>Scales a prompt by the interface zoom, shrinking it further when
/// its natural size exceeds the room it has — see <see cref="ScaleFor"/>.</summary>
internal sealed class PromptFrame : LayoutTransformControl
{
    private readonly Func<ScreenArea?> _screen;
    private bool _held;

    /// <param name="screen">The screen the window is on — its room bounds
    /// the prompt.</param>
    internal PromptFrame(Control card, Func<ScreenArea?> screen)
    {
        _screen = screen;
        LayoutTransform = new ScaleTransform(1, 1);
        // LayoutTransformControl needs one child to transform: the card is
        // measured inside a wrapper at its natural size, and the transform
        // scales that measure into this control's.
        Child = new Panel { Children = { card } };
    }

    /// <summary>Keeps the current scale: later measures no longer
    /// recompute it.</summary>
    internal void Hold() => _held = true;

    /// <summary>The interface zoom when the card's <paramref name="natural"/>
    /// size fits <paramref name="room"/>, otherwise the largest scale that
    /// shrinks it to fit. A degenerate natural size keeps the zoom.</summary>
    internal static double ScaleFor(double zoom, Size natural, Size room)
    {
        if (natural.Width <= 0 || natural.Height <= 0) return zoom;
        return Math.Min(zoom,
            Math.Min(room.Width / natural.Width, room.Height / natural.Height));
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // Once held, the last scale stays even when the screen or the available size changes.
        if (!_held && Child is { } card)
        {
            card.Measure(Size.Infinity);
            // With no screen area, only the available size bounds the room.
            var bounds = _screen()?.Size ?? Size.Infinity;
            var room = new Size(
                Math.Min(bounds.Width, availableSize.Width),
                Math.Min(bounds.Height, availableSize.Height));
            // For example, zoom 1.25, natural 400×600 and room 800×500 give min(1.25, 2, 0.833),
            // so the scale is 0.833.
            var scale = ScaleFor(InterfaceZoom.Factor, card.DesiredSize, room);
            // A new transform is set only when the scale differs, so repeated measures at the same
            // scale leave the current transform in place.
            if (LayoutTransform is not ScaleTransform t || t.ScaleX != scale)
                LayoutTransform = new ScaleTransform(scale, scale);
        }
        return base.MeasureOverride(availableSize);
    }
}

/// <summary>Header of a prompt: the product mark, the requester's name and
/// whether the requester's claim is verified.</summary>
internal sealed partial class PromptHead : UserControl
{
    public PromptHead() => AvaloniaXamlLoader.Load(this);
}
