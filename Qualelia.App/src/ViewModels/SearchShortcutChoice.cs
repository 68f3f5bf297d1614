/*
 * Pairs an installed search-key text with its Label, which the picker displays instead of the
 * text.
 */
namespace Qualelia.App.ViewModels;

/// <summary>
/// One search-key binding in the shortcut picker: the text it installs, and the sentence it appears under.
/// </summary>
internal sealed record SearchShortcutChoice(string Text, string Label)
{
    public override string ToString() => Label;
}
