/*
 * Decides whether the shell reads right to left, and builds the style set applied in that case. Of
 * returns RightToLeft only when the culture's script is right to left and its two-letter language
 * is in the translated set; the one-argument form uses the class's own set. RightToLeftWindows
 * turns every window right to left and right-aligns text blocks and text boxes. It then uses
 * KeepsItsStart to put the start alignment back inside prompt windows, masked inputs and "mono"
 * boxes. The order of the styles in the set matters, because later styles override earlier ones.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Media;
using Avalonia.Styling;
using Qualelia.App.Controls;

namespace Qualelia.App.Globalization;

/// <summary>
/// The direction a person's language reads in, decided once for the whole shell. Only a language
/// the interface has been translated into resolves to right to left. Every other language reads
/// left to right, whatever its script.
/// </summary>
internal static class ReadingDirection
{
    /// <summary>The two-letter names of the languages whose interface has been translated.</summary>
    private static readonly IReadOnlySet<string> _translated = new HashSet<string>(StringComparer.Ordinal);

    /// <summary>The direction a person's language reads in that has been translated; left to right otherwise.</summary>
    internal static FlowDirection Of(System.Globalization.CultureInfo culture) => Of(culture, _translated);

    /// <summary>
    /// The direction a person's language reads in, given the languages whose interface has been
    /// translated. A culture outside the set resolves to left to right, whatever its script.
    /// </summary>
    internal static FlowDirection Of(System.Globalization.CultureInfo culture, IReadOnlySet<string> translated)
    {
        ArgumentNullException.ThrowIfNull(culture);
        ArgumentNullException.ThrowIfNull(translated);
        // Both conditions must hold. A right-to-left culture whose language is not in the set, or
        // a left-to-right culture that is in it, resolves to left to right.
        if (!culture.TextInfo.IsRightToLeft || !translated.Contains(culture.TwoLetterISOLanguageName))
        {
            return FlowDirection.LeftToRight;
        }
        return FlowDirection.RightToLeft;
    }

    /// <summary>
    /// The styles for a shell that reads right to left. The rules are:
    /// <list type="bullet">
    /// <item>Windows flow right to left.</item>
    /// <item>Text blocks stay left to right and align right.</item>
    /// <item>Text boxes align right, and the presenter in a text box's template stays left to right.</item>
    /// <item>Text within prompt windows, masked inputs and monospaced boxes aligns at its start.</item>
    /// </list>
    /// </summary>
    internal static Styles RightToLeftWindows()
    {
        return
        [
            new Style(selector => selector.Is<Window>())
            {
                // FlowDirection is inherited, so this turns every control within the window as
                // well.
                Setters = { new Setter(Visual.FlowDirectionProperty, FlowDirection.RightToLeft) }
            },
            new Style(selector => selector.Is<TextBlock>())
            {
                Setters =
                {
                    new Setter(Visual.FlowDirectionProperty, FlowDirection.LeftToRight),
                    new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right)
                }
            },
            new Style(selector => selector.Is<TextBox>())
            {
                Setters = { new Setter(TextBox.TextAlignmentProperty, TextAlignment.Right) }
            },
            new Style(selector => selector.Is<TextBox>().Template().Is<TextPresenter>())
            {
                Setters = { new Setter(Visual.FlowDirectionProperty, FlowDirection.LeftToRight) }
            },
            KeepsItsStart(selector =>
                selector.OfType<Window>().Class("prompt-window").Descendant()),
            KeepsItsStart(selector =>
                selector.Is<MaskedInput>().Descendant()),
            KeepsItsStart(selector =>
                selector.Is<TextBox>().Class("mono").Template()),
            // An auto-complete box's text box sits in its template, so it is reached as a descendant.
            KeepsItsStart(selector =>
                selector.Is<AutoCompleteBox>().Class("mono").Descendant()),
            new Style(selector => selector.Is<TextBox>().Class("mono"))
            {
                Setters = { new Setter(TextBox.TextAlignmentProperty, TextAlignment.Start) }
            }
        ];
    }

    /// <summary>
    /// Aligns the text blocks and text boxes reached through <paramref name="within"/> at their start.
    /// </summary>
    private static Styles KeepsItsStart(Func<Selector, Selector> within)
    {
        // Both styles share the prefix from within, so one call covers text blocks and text boxes
        // under the same container.
        return new Styles
        {
            new Style(selector => within(selector).Is<TextBlock>())
            {
                Setters =
                {
                    new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Start)
                }
            },
            new Style(selector => within(selector).Is<TextBox>())
            {
                Setters =
                {
                    new Setter(TextBox.TextAlignmentProperty, TextAlignment.Start)
                }
            }
        };
    }
}
