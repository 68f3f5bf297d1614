/*
 * Reads the terms of use embedded in the assembly once, the first time they are asked for, and
 * parses them into a title, a dated status line and headed sections. The version is the last word
 * of the dated line and must be a date. Agreement is checked and recorded by comparing that
 * version with the settings' recorded value. Recording returns a changed copy of the settings and
 * leaves saving to the caller.
 */
using System.Globalization;
using System.Reflection;
using System.Text;
using Qualelia.Core.Settings;

namespace Qualelia.Core.Terms;

/// <summary>
/// The terms of use the app carries in its binary. Their version is the date that ends the text's
/// dated line, and agreement is recorded in the settings as that version.
/// </summary>
public sealed record TermsOfUse(
    string Title, string Status, string Version, IReadOnlyList<TermsSection> Sections
)
{
    /// <summary> The text's file in the project, by its manifest name. </summary>
    const string _resource = "Qualelia.Core.Terms.terms-of-use.txt";

    /// <summary> A note line's mark; such lines are left out of the terms. </summary>
    const string _note = "//";

    /// <summary> A heading line's mark. </summary>
    const string _heading = "## ";

    /// <summary> The terms the app carries — parsed once, so asking is free. </summary>
    static readonly Lazy<TermsOfUse> _carried = new(ReadCarried);

    /// <summary> The terms the app carries. </summary>
    public static TermsOfUse Carried => _carried.Value;

    /// <summary> Whether <paramref name="settings"/> records agreement to exactly these terms. </summary>
    public bool AreAgreedIn(AppSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // Agreement holds only for this exact version string, so any other recorded version, such
        // as an earlier one, counts as not agreed.
        return settings.TermsAgreed == Version;
    }

    /// <summary> <paramref name="settings"/> with agreement to these terms recorded — not saved. </summary>
    public AppSettings AgreedIn(AppSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // The record `with` copy leaves the given settings unchanged, so nothing is stored until
        // the caller saves the result.
        return settings with { TermsAgreed = Version };
    }

    /// <summary> The text's terms — its title and dated line, then its headed sections. Throws <see cref="FormatException"/> if the text has no such shape. </summary>
    internal static TermsOfUse Parse(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        // Empty lines and lines starting with the note mark are dropped wherever they appear, so
        // the indexes below count only meaningful lines. A line holding only spaces is kept.
        var lines = text.ReplaceLineEndings("\n").Split('\n').Where(line => line.Length > 0 && !line.StartsWith(_note, StringComparison.Ordinal)).ToList();
        // This check guarantees that a heading exists at index 2. The section loop below relies on
        // that, because it appends each body line to the last section.
        if (lines.Count < 3 || lines.Take(2).Any(IsHeading) || !IsHeading(lines[2]))
        {
            throw new FormatException("the terms of use start with a title, a dated line and a heading");
        }

        // Only the last space-separated word of the dated line is taken as the version, so any
        // words before it are free text.
        var dated = lines[1].Split(' ');
        var version = dated[^1];
        // The date must be exactly in the yyyy-MM-dd form under the invariant culture, so another
        // date layout is rejected.
        if (!DateOnly.TryParseExact(version, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
        {
            throw new FormatException("the terms of use's dated line ends in no date");
        }

        var sections = new List<(string Title, List<string> Lines)>();
        foreach (var line in lines.Skip(2))
        {
            if (IsHeading(line))
            {
                sections.Add((line[_heading.Length..], []));
            }
            else
            {
                // This never runs before a section exists, because the loop starts at index 2,
                // which is a heading.
                sections[^1].Lines.Add(line);
            }
        }
        return new TermsOfUse(
            lines[0],
            lines[1],
            version,
            [.. sections.Select(section => new TermsSection(section.Title, section.Lines))]
        );
    }

    /// <summary> Whether a line opens a section. </summary>
    static bool IsHeading(string line) => line.StartsWith(_heading, StringComparison.Ordinal);

    /// <summary> The terms the app carries, read out and parsed. </summary>
    static TermsOfUse ReadCarried()
    {
        // The lazy field runs this once. With its default thread-safety mode, an exception thrown
        // here is cached and rethrown on every later access.
        using var stream = typeof(TermsOfUse).Assembly.GetManifestResourceStream(_resource)
            ?? throw new InvalidOperationException("the app carries no terms of use");
        using var readStream = new StreamReader(stream, Encoding.UTF8);
        return Parse(readStream.ReadToEnd());
    }
}
