/*
 * Draws an outline over a target control's bounds and a caption bubble near the bottom edge, both
 * inside one panel laid over the drop area. Show copies the target's position and size into the
 * frame and sets the caption in the same call. Hide only turns the panel off, so the last frame
 * geometry and caption stay until the next Show.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace Qualelia.App.Controls;

/// <summary>Marks off the box a file is about to be dropped into, and says the item will be <em>added</em> to it — the
/// field outlined exactly, and one persistent word set against it.</summary>
internal sealed class DropCue : Panel
{
    private readonly Border _frame;
    private readonly TextBlock _words;

    public DropCue()
    {
        _frame = new Border { Name = "DropFrame", BorderThickness = new Thickness(2), CornerRadius = new CornerRadius(7),
            HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
        _words = new TextBlock { Name = "DropCaption", TextWrapping = TextWrapping.Wrap, MaxWidth = 400 };

        // The panel is not hit-testable, so the overlay never takes pointer or drag events from
        // the controls beneath it.
        IsHitTestVisible = false;
        IsVisible = false;

        // Follows the theme resource rather than a fixed colour.
        _frame.Bind(Border.BorderBrushProperty, _frame.GetResourceObservable("KpTextSecondary"));

        Border bubble = new() { Child = _words, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(24) };
        bubble.Classes.Add("toast");

        Children.Add(_frame);
        Children.Add(bubble);
    }

    /// <summary>Outlines <paramref name="target"/>'s own box on this cue and captions it — the two stay one set, so a
    /// field never wears an outline with no word against it.</summary>
    internal void Show(Control target, string caption)
    {
        ArgumentNullException.ThrowIfNull(target);
        // TranslatePoint gives null when the target and this panel share no visual root, and the
        // frame then falls back to this panel's top-left corner.
        Point place = target.TranslatePoint(default, this) ?? default;
        // With left and top alignment the margin works as an offset: a target at (40, 120) puts
        // the frame's corner 40 across and 120 down.
        _frame.Margin = new Thickness(place.X, place.Y, 0, 0);
        _frame.Width = target.Bounds.Width;
        _frame.Height = target.Bounds.Height;
        _words.Text = caption;
        IsVisible = true;
    }

    internal void Hide() => IsVisible = false;
}
