/*
 * Keyboard chords as the app writes them for people to read: ⌘ and ⇧⌘ on macOS, Ctrl+ and
 * Ctrl+Shift+ elsewhere.
 */
namespace Qualelia.App.ViewModels;

/// <summary>Chords in words.</summary>
internal static class ShortcutText
{
    internal static string Chord(string key) => (OperatingSystem.IsMacOS() ? "⌘" : "Ctrl+") + key;

    internal static string ShiftChord(string key) => (OperatingSystem.IsMacOS() ? "⇧⌘" : "Ctrl+Shift+") + key;
}
