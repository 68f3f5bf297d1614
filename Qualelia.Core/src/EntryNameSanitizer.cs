/*
 * Turns names from outside sources into single-line printable text for display. Sanitize and
 * SanitizeProse share Scrub, which walks the input rune by rune, turns each run of characters
 * IsSafe rejects into one space, stops at a UTF-16 budget and trims. The two differ only in
 * whether '/' survives, and both put Placeholder in place of an empty result. SanitizePath splits
 * on '/' and scrubs each segment with whatever is left of one budget for the whole path. Every
 * result records whether its text differs ordinally from its input.
 */
using System.Globalization;
using System.Text;

namespace Qualelia.Core;

/// <summary>A name with characters that break its cell, its title row, or an editor buffer removed.</summary>
/// <param name="Text">The name with nothing but printable characters in it.</param>
/// <param name="WasAltered"><see langword="true"/> when scrubbing changed anything.</param>
public sealed record SanitizedName(string Text, bool WasAltered);

/// <summary>Single-line text from hostile sources, so the interface can print it.</summary>
/// <remarks>
/// <para>
/// A name arrives from a source Qualelia does not control: a title out of an imported database or
/// another manager's export, an environment variable, a child's stream, a Credential Manager
/// target. The screen reader tables and the Terminal interface print such a name in a cell, so a
/// newline in it splits its own cell and later names spill into rows of their own. A character its
/// encoding cannot represent prints as nothing and silently names a different entry, and a
/// direction override displays a name that is not the text it compares equal to.
/// </para>
/// <para>
/// Scrubbing is for display. A name inside the vault goes unchanged: store what the user typed, and
/// refuse or confirm at the interface rather than rewriting at rest.
/// </para>
/// </remarks>
public static class EntryNameSanitizer
{
    /// <summary>The longest name a cell, a row, or a search box gets.</summary>
    public const int MaximumLength = 128;

    /// <summary>What remains of a name with nothing printable left in it.</summary>
    public const string Placeholder = "(unnamed)";

    /// <summary>Sanitizes a single-line name such as a key, a job name, or a Credential Manager target.</summary>
    /// <param name="raw">The name to scrub.</param>
    /// <param name="maximumLength">The longest name kept, in UTF-16 code units.</param>
    public static SanitizedName Sanitize(string raw, int maximumLength = MaximumLength)
    {
        ArgumentNullException.ThrowIfNull(raw);
        // A zero budget would scrub every name to nothing, so it is rejected rather than always
        // yielding Placeholder.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maximumLength);

        string text = Scrub(raw, maximumLength);
        // An empty input, or one of only unsafe characters and spaces, reads as Placeholder and
        // counts as altered; an input already reading exactly Placeholder counts as unaltered.
        if (text.Length == 0) text = Placeholder;
        return new(text, !string.Equals(text, raw, StringComparison.Ordinal));
    }

    /// <summary>
    /// Sanitizes a name that may hold folders. Unlike <see cref="Sanitize"/> the path separator
    /// <c>/</c> passes through unchanged.
    /// </summary>
    public static SanitizedName SanitizeProse(string raw, int maximumLength = MaximumLength)
    {
        ArgumentNullException.ThrowIfNull(raw);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maximumLength);

        // Same steps as Sanitize except that '/' survives, so a folder path prints with its
        // separators.
        string text = Scrub(raw, maximumLength, allowPathSeparator: true);
        if (text.Length == 0) text = Placeholder;
        return new(text, !string.Equals(text, raw, StringComparison.Ordinal));
    }

    internal static string Scrub(string raw, int maximumLength, bool allowPathSeparator = false, bool display = false)
    {
        StringBuilder scrubbed = new(Math.Min(raw.Length, maximumLength));
        // Two chars hold any rune, since a scalar outside the Basic Multilingual Plane encodes as
        // one surrogate pair.
        Span<char> encoded = stackalloc char[2];
        int length = 0;
        bool lastWasSpace = false;

        foreach (Rune rune in raw.EnumerateRunes())
        {
            // Stops rather than skips, so a long name is cut at the budget, and a surrogate pair
            // that would straddle it is dropped whole instead of split.
            if (length + rune.Utf16SequenceLength > maximumLength) break;
            length += rune.Utf16SequenceLength;

            if (display ? IsPrintable(rune) : IsSafe(rune, allowPathSeparator))
            {
                int units = rune.EncodeToUtf16(encoded);
                scrubbed.Append(encoded[..units]);
                // Typed spaces count too, so an unsafe run right after a space adds no second one.
                lastWasSpace = rune.Value == ' ';
            }
            else if (!lastWasSpace)
            {
                // A run of unsafe characters becomes a single space.
                scrubbed.Append(' ');
                lastWasSpace = true;
            }
        }

        // Trim drops the spaces that unsafe characters left at either end, which can leave the
        // result empty.
        return scrubbed.ToString().Trim();
    }

    /// <summary>
    /// Sanitizes a UTF-8 <c>/</c>-path value segment by segment, holding every segment to
    /// <paramref name="maximumLength"/> so the whole path cannot run a name many segments long past
    /// a display that only prints a cell's worth.
    /// </summary>
    /// <param name="path">A path a source handed us, in its printed form.</param>
    /// <param name="maximumSegments">The most segments kept.</param>
    public static SanitizedName SanitizePath(
        string path, int maximumSegments = 16, int maximumLength = MaximumLength)
    {
        ArgumentNullException.ThrowIfNull(path);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maximumSegments);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maximumLength);
        if (path.Length == 0) return new(string.Empty, false);

        string[] segments = path.Split('/');
        // Segments past maximumSegments are dropped, and that alone marks the result altered.
        int kept = Math.Min(segments.Length, maximumSegments);
        StringBuilder sanitized = new(Math.Min(path.Length, maximumLength));
        bool alteredSoFar = kept != segments.Length;

        for (int i = 0; i < kept; i++)
        {
            int separator = i > 0 ? 1 : 0;
            // One budget covers the whole path, separators included: with a limit of 10 and a
            // first segment scrubbed to "abcdefgh", the second segment gets 10 - 8 - 1 = 1 unit.
            int lengthLeft = maximumLength - sanitized.Length - separator;
            // Once nothing fits after the next separator, the remaining segments are dropped and
            // the path counts as altered.
            if (lengthLeft <= 0)
            {
                alteredSoFar = true;
                break;
            }
            if (separator == 1) sanitized.Append('/');
            // Split has already removed the '/' characters, so the segment needs no separator
            // allowance; an empty segment, as in "a//b", stays empty and gets no Placeholder.
            string segment = Scrub(segments[i], lengthLeft);
            alteredSoFar |= !string.Equals(segment, segments[i], StringComparison.Ordinal);
            sanitized.Append(segment);
        }

        return new(sanitized.ToString(), alteredSoFar);
    }

    /// <summary>
    /// A character that keeps a line printable: none of the ways one name can smuggle a layout
    /// break, lose its glyph, or reverse its own display order in an ordinary string.
    /// </summary>
    private static bool IsSafe(Rune rune, bool allowPathSeparator) =>
        // Safe unless structural, except that '/' passes when the caller allows path separators.
        IsPrintable(rune) && (!IsStructural(rune) || allowPathSeparator && rune.Value == '/');

    /// <summary>A character that neither breaks the line nor hides or reorders what is printed.</summary>
    private static bool IsPrintable(Rune rune)
    {
        // Enumerating ill-formed UTF-16, such as a lone surrogate, yields the replacement
        // character, so such input is unsafe too.
        if (rune == Rune.ReplacementChar || Rune.IsControl(rune)) return false;
        switch (Rune.GetUnicodeCategory(rune))
        {
            case UnicodeCategory.LineSeparator:
            case UnicodeCategory.ParagraphSeparator:
            // Format covers invisible characters such as the bidirectional overrides and
            // zero-width joiners.
            case UnicodeCategory.Format:
            case UnicodeCategory.PrivateUse:
                return false;
        }
        return true;
    }

    /// <summary>
    /// ASCII the way one of Qualelia's own syntaxes reads it: an entry path's <c>/</c> is a
    /// folder, angle brackets, square and curly brackets and the like carry meaning of their own.
    /// Everything else ASCII is one name a source wrote, so an <c>&amp;</c> or a quote passes
    /// through rather than rewriting what the source stored.
    /// </summary>
    private static bool IsStructural(Rune rune) => rune.IsAscii && rune.Value is
        '/' or '<' or '>'
        or '[' or ']' or '\\' or '{' or '|' or '}' or '`';
}
