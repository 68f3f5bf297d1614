/*
 * Joins a list of names into running text in the interface's language: one name alone, two with
 * "and", more with commas and a final "and".
 */
using System.Globalization;
using Qualelia.App.Resources;

namespace Qualelia.App.Globalization;

/// <summary>Lists in words.</summary>
internal static class Words
{
    /// <summary>"a", "a and b", "a, b and c"; empty for none.</summary>
    internal static string And(IReadOnlyList<string> names) => names.Count switch
    {
        0 => string.Empty,
        1 => names[0],
        _ => string.Format(CultureInfo.CurrentCulture, Strings.ValueAndValue, string.Join(", ", names.Take(names.Count - 1)), names[^1]),
    };
}
