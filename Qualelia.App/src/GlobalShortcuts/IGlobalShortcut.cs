/*
 * A system-wide key chord the quick search answers to: IGlobalShortcut is the platform's claim on
 * it (X11GlobalShortcut on Linux), NoGlobalShortcut the stand-in where none can be claimed, saying
 * why. GlobalChord is the chord itself, read from the settings' text ("Ctrl+Shift+Space").
 */
namespace Qualelia.App.GlobalShortcuts;

/// <summary>One chord claimed system-wide.</summary>
internal interface IGlobalShortcut : IDisposable
{
    /// <summary>Why this desktop offers no global shortcut, or null when it does.</summary>
    string? Unavailable { get; }

    /// <summary>The chord was struck; raised on the UI thread.</summary>
    event EventHandler? Pressed;

    /// <summary>Claims <paramref name="chord"/> in place of any earlier one; false when the desktop refused it.</summary>
    bool TryRegister(GlobalChord chord);

    /// <summary>Lets the chord go.</summary>
    void Unregister();
}

/// <summary>The shortcut of a desktop that has none.</summary>
internal sealed class NoGlobalShortcut(string reason) : IGlobalShortcut
{
    public string? Unavailable => reason;

    public event EventHandler? Pressed { add { } remove { } }

    public bool TryRegister(GlobalChord chord) => false;

    public void Unregister() { }

    public void Dispose() { }
}

/// <summary>The modifier keys of a chord.</summary>
[Flags]
internal enum ChordModifiers
{
    None = 0,
    Shift = 1,
    Control = 2,
    Alt = 4,
}

/// <summary>The key a chord ends on.</summary>
internal enum ChordKey
{
    Space,
    K,
}

/// <summary>A global chord: modifiers and a key.</summary>
internal sealed record GlobalChord(ChordModifiers Modifiers, ChordKey Key)
{
    /// <summary>The quick search's chord unless the settings choose another.</summary>
    internal static GlobalChord Default { get; } = new(ChordModifiers.Control | ChordModifiers.Shift, ChordKey.Space);

    /// <summary>Reads "Ctrl+Shift+Space" or "Ctrl+Alt+K"; null for text that is no such chord.</summary>
    internal static GlobalChord? Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;
        var modifiers = ChordModifiers.None;
        ChordKey? key = null;
        foreach (var part in text.Split('+', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
        {
            switch (part.ToLowerInvariant())
            {
                case "ctrl" or "control": modifiers |= ChordModifiers.Control; break;
                case "shift": modifiers |= ChordModifiers.Shift; break;
                case "alt" or "option": modifiers |= ChordModifiers.Alt; break;
                case "space": key = ChordKey.Space; break;
                case "k": key = ChordKey.K; break;
                default: return null;
            }
        }
        return key is { } k && modifiers != ChordModifiers.None ? new GlobalChord(modifiers, k) : null;
    }

    public override string ToString() =>
        string.Concat((Modifiers.HasFlag(ChordModifiers.Control) ? "Ctrl+" : ""), (Modifiers.HasFlag(ChordModifiers.Alt) ? "Alt+" : ""),
            (Modifiers.HasFlag(ChordModifiers.Shift) ? "Shift+" : ""), Key == ChordKey.K ? "K" : "Space");
}
