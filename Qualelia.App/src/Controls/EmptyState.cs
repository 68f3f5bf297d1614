/*
 * Holds an empty list's icon, text, helper and helper-words strings as styled properties, so
 * styles and bindings can set them. The class itself has no logic, and how the values appear comes
 * from its template.
 */
using Avalonia;
using Avalonia.Controls;

namespace Qualelia.App.Controls;

/// <summary>A list or history that has nothing in it — an icon, one line about what belongs there, and a helper line.</summary>
internal sealed class EmptyState : ContentControl
{
    internal static readonly StyledProperty<string> IconProperty =
        AvaloniaProperty.Register<EmptyState, string>(nameof(Icon));

    internal static readonly StyledProperty<string> TextProperty =
        AvaloniaProperty.Register<EmptyState, string>(nameof(Text));

    internal static readonly StyledProperty<string> HelperProperty =
        AvaloniaProperty.Register<EmptyState, string>(nameof(Helper));

    /// <summary>
    /// HelperWords is a fourth string beside Helper, and nothing in this class reads either one or
    /// relates the two.
    /// </summary>
    internal static readonly StyledProperty<string> HelperWordsProperty =
        AvaloniaProperty.Register<EmptyState, string>(nameof(HelperWords));

    internal string Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    internal string Text
    {
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    internal string Helper
    {
        get => GetValue(HelperProperty);
        set => SetValue(HelperProperty, value);
    }

    internal string HelperWords
    {
        get => GetValue(HelperWordsProperty);
        set => SetValue(HelperWordsProperty, value);
    }
}
