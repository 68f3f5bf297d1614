/*
 * Marks each child of a vertical stack with whether a visible row comes before it, so row
 * templates can draw a divider from the inherited FollowsARow value.
 */
using Avalonia;
using Avalonia.Controls;

namespace Qualelia.App.Controls;

/// <summary>
/// An unframed list: runs of rows separated by hairlines. Each row, and everything inside
/// it, answers to <see cref="FollowsARowProperty"/>: a divider goes before a row exactly
/// when a visible row came before it. The children stay plain `ListBoxItem`s, so
/// selection, focus and keyboard handling remain `ListBox`'s. This panel only marks the
/// rows, and the measure is left to <see cref="StackPanel"/>.
/// </summary>
internal sealed class GroupedRows : StackPanel
{
    internal static readonly AttachedProperty<bool> FollowsARowProperty =
        AvaloniaProperty.RegisterAttached<GroupedRows, Control, bool>("FollowsARow", inherits: true);

    protected override Size ArrangeOverride(Size finalSize)
    {
        var visibleBefore = false;
        // Marks are refreshed on every arrange, and hidden rows get one too. Example: A hidden,
        // then B and C visible, gives A false, B false, C true.
        foreach (var item in Children)
        {
            item.SetValue(FollowsARowProperty, visibleBefore);
            visibleBefore |= item.IsVisible;
        }

        return base.ArrangeOverride(finalSize);
    }
}
