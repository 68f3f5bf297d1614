/*
 * One segment of a segmented choice: a toggle that reads as one of several side by side (style
 * class "segment"), checked while its choice is the one in force.
 */
using Avalonia.Controls.Primitives;

namespace Qualelia.App.Controls;

/// <summary>A segment of a segmented choice.</summary>
public sealed class ChoiceSegment : ToggleButton
{
    protected override Type StyleKeyOverride => typeof(ToggleButton);
}
