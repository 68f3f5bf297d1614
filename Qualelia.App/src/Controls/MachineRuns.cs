/*
 * Marks text that the machine wrote (names, paths, times) so it reads left to right whatever the
 * interface's reading direction: InText on a TextBlock, and Words to set such text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace Qualelia.App.Controls;

/// <summary>Runs of machine text inside the interface's own.</summary>
public static class MachineRuns
{
    public static readonly AttachedProperty<bool> InTextProperty =
        AvaloniaProperty.RegisterAttached<TextBlock, bool>("InText", typeof(MachineRuns));

    static MachineRuns() =>
        InTextProperty.Changed.AddClassHandler<TextBlock>((text, e) =>
            text.FlowDirection = e.NewValue is true ? FlowDirection.LeftToRight : text.FlowDirection);

    public static bool GetInText(TextBlock text) => text.GetValue(InTextProperty);
    public static void SetInText(TextBlock text, bool value) => text.SetValue(InTextProperty, value);

    /// <summary>Sets <paramref name="words"/> as machine text.</summary>
    public static void SetWords(TextBlock text, string words)
    {
        SetInText(text, true);
        text.Text = words;
    }
}
