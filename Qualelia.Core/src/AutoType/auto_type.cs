/*
 * Sets out auto-type's vocabulary: where a sequence came from, the named keys and modifiers it can
 * hold, how a window title matched a pattern, and a reader of one-time code settings that gives a
 * refusal when it cannot.
 */
namespace Qualelia.Core.AutoType;

/// <summary>Keystrokes KeePass's syntax can name beyond ordinary text.</summary>
public enum AutoTypeKey
{
    /// <summary>
    /// Members are numbered in declaration order from Tab at 0, so moving a line renumbers every
    /// key after it.
    /// </summary>
    Tab, Enter, Space,
    Up, Down, Left, Right,
    Insert, Delete, Home, End, PageUp, PageDown,
    Backspace, Break, Escape, Help,
    Add, Subtract, Multiply, Divide,
    F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15, F16,
}

/// <summary>A modifier applies to the keystroke that follows it.</summary>
[Flags]
public enum AutoTypeModifiers { None = 0, Shift = 1, Control = 2, Alt = 4 }

/// <summary>Reads the one-time code settings an entry holds, or says why it cannot.</summary>
internal delegate Totp.TotpSpec TotpReader(out string refusal);
