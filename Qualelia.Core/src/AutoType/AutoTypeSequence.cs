/*
 * Reads a KeePass Auto-Type sequence into tokens: plain characters, {KEY} and {KEY n} presses,
 * the +, ^ and % modifiers for the next key or character, ~ for Enter, field placeholders, {TOTP},
 * {DELAY n} pauses, {DELAY=n} key delays and {CLEARFIELD}. Anything else is refused with the
 * clause that follows "its Auto-Type sequence".
 */
using System.Globalization;

namespace Qualelia.Core.AutoType;

/// <summary>One piece of a sequence, with the text it was written as.</summary>
internal abstract record SequenceToken(string Written);

/// <summary>A named key, pressed <paramref name="Count"/> times with modifiers held.</summary>
internal sealed record KeyToken(string Written, AutoTypeKey Key, AutoTypeModifiers Modifiers, int Count) : SequenceToken(Written);

/// <summary>A sequence's tokens, or why it cannot be typed.</summary>
internal sealed record SequenceReading(IReadOnlyList<SequenceToken> Tokens, string? Refusal);

/// <summary>Reads Auto-Type sequences.</summary>
internal static class AutoTypeSequence
{
    private const int MostRepeats = 100;

    private static readonly Dictionary<string, AutoTypeKey> _keys = new(StringComparer.OrdinalIgnoreCase)
    {
        ["TAB"] = AutoTypeKey.Tab, ["ENTER"] = AutoTypeKey.Enter, ["SPACE"] = AutoTypeKey.Space,
        ["UP"] = AutoTypeKey.Up, ["DOWN"] = AutoTypeKey.Down, ["LEFT"] = AutoTypeKey.Left, ["RIGHT"] = AutoTypeKey.Right,
        ["INSERT"] = AutoTypeKey.Insert, ["INS"] = AutoTypeKey.Insert, ["DELETE"] = AutoTypeKey.Delete, ["DEL"] = AutoTypeKey.Delete,
        ["HOME"] = AutoTypeKey.Home, ["END"] = AutoTypeKey.End, ["PGUP"] = AutoTypeKey.PageUp, ["PGDN"] = AutoTypeKey.PageDown,
        ["BACKSPACE"] = AutoTypeKey.Backspace, ["BS"] = AutoTypeKey.Backspace, ["BKSP"] = AutoTypeKey.Backspace,
        ["BREAK"] = AutoTypeKey.Break, ["ESC"] = AutoTypeKey.Escape, ["HELP"] = AutoTypeKey.Help,
        ["ADD"] = AutoTypeKey.Add, ["SUBTRACT"] = AutoTypeKey.Subtract, ["MULTIPLY"] = AutoTypeKey.Multiply, ["DIVIDE"] = AutoTypeKey.Divide,
    };

    private static readonly Dictionary<string, string> _fields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["TITLE"] = "Title", ["USERNAME"] = "UserName", ["PASSWORD"] = "Password", ["URL"] = "URL", ["NOTES"] = "Notes",
    };

    /// <summary>The tokens of <paramref name="sequence"/>.</summary>
    public static SequenceReading Read(string sequence)
    {
        var tokens = new List<SequenceToken>();
        // Collects +, ^ and % until the next key or character uses them. Each token added resets
        // it to None, so "+^a" types a with Shift and Control, and a following b with neither.
        var modifiers = AutoTypeModifiers.None;
        for (var at = 0; at < sequence.Length;)
        {
            var c = sequence[at];
            var held = c switch { '+' => AutoTypeModifiers.Shift, '^' => AutoTypeModifiers.Control, '%' => AutoTypeModifiers.Alt, _ => AutoTypeModifiers.None };
            if (held != AutoTypeModifiers.None)
            {
                modifiers |= held;
                at++;
                continue;
            }
            // Parentheses group keys under a modifier in the written syntax, and that grouping is
            // refused rather than typed flat.
            if (c is '(' or ')')
                return Refused("holds " + Shown(c.ToString()) + ", a key group qualelia does not type");
            if (c == '~')
            {
                tokens.Add(new KeyToken("~", AutoTypeKey.Enter, modifiers, 1));
                modifiers = AutoTypeModifiers.None;
                at++;
                continue;
            }
            if (c != '{')
            {
                // A high surrogate takes the character after it as one character token, so a
                // character outside the basic plane is typed whole. A lone high surrogate at the
                // very end is taken alone.
                var rune = char.IsHighSurrogate(c) && at + 1 < sequence.Length ? sequence.Substring(at, 2) : c.ToString();
                tokens.Add(new CharacterToken(rune, rune, modifiers, 1));
                modifiers = AutoTypeModifiers.None;
                at += rune.Length;
                continue;
            }
            // "{}}" and "{{}" type a brace; otherwise the placeholder ends at the first '}'.
            var close = sequence.IndexOf('}', at + 2 <= sequence.Length ? at + 2 : at + 1);
            // Brace escapes are traced here. For "{}}", the char after '{' is '}' and the next is
            // too, so close is 2 and the inner text is "}". A bare "{}" gets -1 and is refused as
            // unclosed. For "{{}", the search from at+2 finds close 2, giving inner "{".
            if (at + 1 < sequence.Length && sequence[at + 1] == '}') close = at + 2 < sequence.Length && sequence[at + 2] == '}' ? at + 2 : -1;
            if (close < 0) return Refused("holds an unclosed '{'");
            var written = sequence[at..(close + 1)];
            var token = Token(written, written[1..^1], modifiers, out var refusal);
            if (token is null) return Refused(refusal!);
            tokens.Add(token);
            modifiers = AutoTypeModifiers.None;
            at = close + 1;
        }
        // A modifier still held at the end, as in "abc+", refuses the whole sequence.
        return modifiers == AutoTypeModifiers.None
            ? new SequenceReading(tokens, null)
            : Refused("ends with a modifier that applies to nothing");
    }

    /// <summary>A written token as a sentence shows it.</summary>
    public static string Shown(string written) => "'" + EntryNameSanitizer.Sanitize(written, 64).Text + "'";

    /// <summary>
    /// The inner text is tried in this order: escaped characters, S: fields, named fields, TOTP,
    /// CLEARFIELD, DELAY=, then a name with an optional count after a space. Only key and character
    /// tokens carry the held modifiers; Read clears them after any token.
    /// </summary>
    private static SequenceToken? Token(string written, string inner, AutoTypeModifiers modifiers, out string? refusal)
    {
        refusal = null;
        // "{+}" types a literal plus instead of holding Shift. The same goes for the other listed
        // characters.
        if (inner.Length == 1 && "{}+^%~()[]".Contains(inner[0]))
            return new CharacterToken(written, inner, modifiers, 1);
        // "{S:}" with nothing after the colon is not read as a field. It falls through to the name
        // checks below and is refused there.
        if (inner.StartsWith("S:", StringComparison.OrdinalIgnoreCase) && inner.Length > 2)
            return new FieldToken(written, inner[2..]);
        if (_fields.TryGetValue(inner, out var field))
            return new FieldToken(written, field);
        if (string.Equals(inner, "TOTP", StringComparison.OrdinalIgnoreCase))
            return new TotpToken(written);
        if (string.Equals(inner, "CLEARFIELD", StringComparison.OrdinalIgnoreCase))
            return new ClearFieldToken(written);
        if (inner.StartsWith("DELAY=", StringComparison.OrdinalIgnoreCase))
            return Milliseconds(inner[6..], out var delay) ? new KeyDelayToken(written, delay) : Bad(written, out refusal);

        // The count is whatever follows the last space. "{TAB 3}" splits into TAB and 3.
        // NumberStyles.None rejects signs, so "{TAB -1}" is unreadable. A count above MostRepeats
        // is also unreadable. A count of 0 passes this check.
        var space = inner.LastIndexOf(' ');
        var name = space < 0 ? inner : inner[..space];
        var count = 1;
        if (space >= 0 && !(int.TryParse(inner[(space + 1)..], NumberStyles.None, CultureInfo.InvariantCulture, out count) && count <= MostRepeats))
            return Bad(written, out refusal);
        // "{DELAY}" with no number after a space is refused as unreadable.
        if (string.Equals(name, "DELAY", StringComparison.OrdinalIgnoreCase))
            return space >= 0 && Milliseconds(inner[(space + 1)..], out var pause) ? new PauseToken(written, pause) : Bad(written, out refusal);
        if (_keys.TryGetValue(name, out var key))
            return new KeyToken(written, key, modifiers, count);
        // "{F5}" maps to F1 + 4. A leading zero still parses, so "{F05}" is F5 too. "{F0}" and
        // "{F17}" fall through to the later checks.
        if (name.Length is 2 or 3 && name[0] is 'F' or 'f' && int.TryParse(name[1..], NumberStyles.None, CultureInfo.InvariantCulture, out var f) && f is >= 1 and <= 16)
            return new KeyToken(written, AutoTypeKey.F1 + (f - 1), modifiers, count);
        // Any other single non-control character may take a count, so "{a 3}" types a three times
        // with the held modifiers.
        if (name.Length == 1 && !char.IsControl(name[0]))
            return new CharacterToken(written, name, modifiers, count);
        // Here the text was well formed but names nothing supported. Bad covers text that could
        // not be parsed, hence the two wordings.
        refusal = "holds " + Shown(written) + ", which qualelia does not type";
        return null;
    }

    /// <summary>
    /// Delays are whole milliseconds from 0 to 60,000. "{DELAY=60001}" and "{DELAY=1.5}" are
    /// unreadable.
    /// </summary>
    private static bool Milliseconds(string text, out int milliseconds) =>
        int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out milliseconds) && milliseconds <= 60_000;

    private static SequenceToken? Bad(string written, out string? refusal)
    {
        refusal = "holds " + Shown(written) + ", which qualelia cannot read";
        return null;
    }

    /// <summary>
    /// A refused reading carries no tokens, not even those read before the refusal.
    /// </summary>
    private static SequenceReading Refused(string refusal) => new([], refusal);
}
