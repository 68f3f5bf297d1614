/*
 * The drop-down a button opens for its choices: a menu flyout that opens below the button.
 */
using Avalonia.Controls;

namespace Qualelia.App.Controls;

/// <summary>A button's menu of choices.</summary>
internal sealed class ButtonMenu : MenuFlyout
{
    public ButtonMenu() => Placement = PlacementMode.BottomEdgeAlignedLeft;
}
