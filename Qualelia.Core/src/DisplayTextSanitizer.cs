/*
 * Makes free text from outside sources (paths, addresses, usernames, command lines, notes) safe to
 * print on one line. It shares EntryNameSanitizer's scrub but keeps every printable character,
 * the ASCII that entry names reserve included, and an empty result stays empty.
 */
namespace Qualelia.Core;

/// <summary>Printable single-line text for display, from any source.</summary>
public static class DisplayTextSanitizer
{
    /// <summary>The default budget, in UTF-16 code units.</summary>
    public const int MaximumLength = 512;

    /// <summary>
    /// Turns each run of control, format, separator or private-use characters into one space,
    /// cuts the text at <paramref name="maximumLength"/> and trims it.
    /// </summary>
    public static SanitizedName Sanitize(string raw, int maximumLength = MaximumLength)
    {
        ArgumentNullException.ThrowIfNull(raw);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maximumLength);
        string text = EntryNameSanitizer.Scrub(raw, maximumLength, display: true);
        return new(text, !string.Equals(text, raw, StringComparison.Ordinal));
    }
}
