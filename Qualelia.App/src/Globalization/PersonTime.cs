/*
 * Formats dates and times for display in the current culture's standard patterns, with every
 * public method routing through Read. Read switches to a fixed year-month-day pattern in the
 * invariant culture when the current culture is the invariant one, or when the date lies outside
 * the culture's calendar range. Right-to-left cultures get their text wrapped in right-to-left
 * marks. Every method formats the offset's own clock time and ignores the offset itself.
 */
using System.Globalization;

namespace Qualelia.App.Globalization;

/// <summary>
/// Dates and times as the person's culture writes them. The invariant forms are used for the
/// invariant culture, and where the culture's calendar cannot hold the moment.
/// </summary>
internal static class PersonTime
{
    /// <summary>The right-to-left mark that wraps a right-to-left culture's text.</summary>
    private const char _rightToLeftMark = '\u200F';

    /// <summary>
    /// Read on every call, so a change to CurrentCulture shows in the next string formatted.
    /// </summary>
    private static CultureInfo Culture => CultureInfo.CurrentCulture;

    /// <summary>A date and time, hours and minutes.</summary>
    internal static string Moment(DateTimeOffset at) =>
        Read(at.DateTime, "g", "yyyy-MM-dd HH:mm");

    /// <summary>A date and time to the second.</summary>
    internal static string MomentWithSeconds(DateTimeOffset at) =>
        Read(at.DateTime, "G", "yyyy-MM-dd HH:mm:ss");

    /// <summary>A date, as a person reads one.</summary>
    internal static string Date(DateTimeOffset at) => Read(at.DateTime, "d", "yyyy-MM-dd");

    /// <summary>The time of day, in the culture's short form.</summary>
    internal static string Clock(DateTimeOffset at) => Read(at.DateTime, "t", "HH:mm");

    /// <summary>
    /// The time of day to the second, in the culture's long time pattern.
    /// </summary>
    internal static string ClockWithSeconds(DateTimeOffset at) => Read(at.DateTime, "T", "HH:mm:ss");

    /// <summary>The abbreviated weekday.</summary>
    internal static string Weekday(DateTimeOffset at) => Read(at.DateTime, "ddd", "ddd");

    /// <summary>
    /// Month and day, in the culture's <see cref="DateTimeFormatInfo.MonthDayPattern"/> with the
    /// month abbreviated.
    /// </summary>
    internal static string MonthDay(DateTimeOffset at) =>
        Read(at.DateTime, Culture.DateTimeFormat.MonthDayPattern.Replace("MMMM", "MMM", StringComparison.Ordinal), "MM-dd");

    /// <summary>A day in long form. The invariant form leaves out the year within the current year.</summary>
    internal static string Day(DateTime day, DateTime today) =>
        Read(day, "D", Culture.Name.Length == 0
            ? (day.Year == today.Year ? "dddd, MMMM d" : "MMMM d, yyyy")
            : "yyyy-MM-dd");

    /// <summary>
    /// The invariant culture is recognised by its empty Name. The invariant pattern is then used:
    /// Day, for example, gives "dddd, MMMM d" within today's year and "MMMM d, yyyy" otherwise. It
    /// gives yyyy-MM-dd only when a named culture's calendar cannot hold the date.
    /// </summary>
    private static string Read(DateTime at, string culturePattern, string isoPattern)
    {
        CultureInfo culture = Culture;
        if (culture.Name.Length == 0 || !InCalendar(at, culture.DateTimeFormat.Calendar))
        {
            // Formatting with the invariant culture keeps the digits, separators and names fixed,
            // whatever the current culture is.
            return at.ToString(isoPattern, CultureInfo.InvariantCulture);
        }
        // The culture pattern may be a standard specifier such as "g" or a custom one such as
        // MonthDay's rewritten pattern.
        string text = at.ToString(culturePattern, culture);
        if (!culture.TextInfo.IsRightToLeft)
        {
            return text;
        }
        // The marks keep a surface that resolves its direction from the text from reading it left
        // to right.
        return _rightToLeftMark + text + _rightToLeftMark;
    }

    /// <summary>
    /// Whether <paramref name="at"/> falls within a calendar's supported span, outside which the
    /// calendar cannot format it.
    /// </summary>
    private static bool InCalendar(DateTime at, Calendar calendar) =>
        at >= calendar.MinSupportedDateTime && at <= calendar.MaxSupportedDateTime;
}
