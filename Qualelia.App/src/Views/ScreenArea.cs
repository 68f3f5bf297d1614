using Avalonia;
using Avalonia.Platform;

namespace Qualelia.App.Views;

/// <summary>The room a display leaves a window, in the interface's own units.</summary>
internal sealed record ScreenArea(Size Size)
{
    /// <summary>The working area of <paramref name="screen"/>, or null for a screen with no area.</summary>
    internal static ScreenArea? Of(Screen screen) =>
        screen.WorkingArea is { Width: > 0, Height: > 0 } area && screen.Scaling > 0
            ? new ScreenArea(new Size(area.Width / screen.Scaling, area.Height / screen.Scaling))
            : null;
}
