using System;

namespace Qualelia.Core.AutoType;

/// <summary>
/// Represents a single character to be typed, optionally with modifier keys held down
/// and repeated a number of times.
/// </summary>
/// <param name="Written">Raw sequence text, e.g. <c>{A}</c> or <c>{^}</c>.</param>
/// <param name="Character">Single-character string (UTF-16).</param>
/// <param name="Modifiers">Modifiers to hold down while the character is typed.</param>
/// <param name="Count">How many times to repeat the character (<c>{A 5}</c> → 5).</param>
internal sealed record CharacterToken(
    string Written,
    string Character,
    AutoTypeModifiers Modifiers,
    int Count) : SequenceToken(Written);

/// <summary>
/// Represents a <c>{FIELD:X}</c> reference to a field of the entry.
/// </summary>
/// <param name="Written">Raw sequence text, e.g. <c>{FIELD:Password}</c>.</param>
/// <param name="Field">Field path after the <c>FIELD:</c> prefix (e.g. <c>Password</c>, <c>URL</c>, or <c>Custom.Name</c>).</param>
internal sealed record FieldToken(string Written, string Field) : SequenceToken(Written);

/// <summary>
/// Represents a <c>{TOTP}</c> reference — the generated TOTP code is typed at this point.
/// </summary>
/// <param name="Written">Raw sequence text, e.g. <c>{TOTP}</c>.</param>
internal sealed record TotpToken(string Written) : SequenceToken(Written);

/// <summary>
/// Represents a <c>{PAUSE:N}</c> directive.
/// </summary>
/// <param name="Written">Raw sequence text, e.g. <c>{PAUSE:300}</c>.</param>
/// <param name="Milliseconds">Pause duration in milliseconds.</param>
internal sealed record PauseToken(string Written, int Milliseconds) : SequenceToken(Written);

/// <summary>
/// Represents a <c>{DELAY:N}</c> directive setting a delay between keystrokes.
/// </summary>
/// <param name="Written">Raw sequence text, e.g. <c>{DELAY:30}</c>.</param>
/// <param name="Milliseconds">Pre-key delay in milliseconds.</param>
internal sealed record KeyDelayToken(string Written, int Milliseconds) : SequenceToken(Written);

/// <summary>
/// Represents a directive that clears the focused field.
/// </summary>
/// <param name="Written">Raw sequence text.</param>
internal sealed record ClearFieldToken(string Written) : SequenceToken(Written);

/// <summary>
/// Represents a silent marker in the sequence.
/// </summary>
/// <param name="Written">Raw sequence text.</param>
internal sealed record SilentToken(string Written) : SequenceToken(Written);
