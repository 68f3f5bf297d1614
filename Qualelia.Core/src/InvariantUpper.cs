/*
 * Upper-cases single characters and strings with the invariant culture for marker matching,
 * mapping every character except the long s; the string form is the char form applied position by
 * position.
 */
using System;
using System.Runtime.CompilerServices;

namespace Qualelia.Core;

/// <summary>
/// Invariant upper-casing (CA1308) for text matched against durable markers — the OTP reference's decimal
/// body, a field's field references, the OTP key strings and their presets' letter codes.
/// </summary>
public static class InvariantUpper
{
    // The long s upper-cases invariantly to 'S'; it is kept as it is, so it never matches an ASCII 'S' in a
    // marker.
    private const char _longS = '\u017F';

    /// <summary>The invariant upper case of <paramref name="c"/>, leaving the long s as it is.</summary>
    /// <param name="c">The character to upper-case.</param>
    /// <returns>The upper-cased character.</returns>
    public static char Of(char c) => c == _longS ? c : char.ToUpperInvariant(c);

    /// <summary>The invariant-upper-cased form of <paramref name="text"/>, matching decoded field references.</summary>
    /// <param name="text">The text to upper-case.</param>
    /// <returns>The upper-cased text.</returns>
    public static string Of(string text)
    {
        // A null text throws here rather than inside string.Create.
        ArgumentNullException.ThrowIfNull(text);
        // Each character maps to exactly one character, so the result has the source's length and
        // is written straight into the new string's buffer; passing text as state keeps the static
        // lambda free of captures.
        return string.Create(text.Length, text, static (upper, source) =>
        {
            // For example "ſeed" becomes "ſEED": the long s stays as it is, so it cannot turn into
            // an 'S' that would match a marker.
            for (var i = 0; i < source.Length; i++) upper[i] = Of(source[i]);
        });
    }
}
