/*
 * Gives a slash-separated group path one display form.
 */
using System;

namespace Qualelia.Core.Editing;

/// <summary>
/// Where a written item lands, worded for the people who must agree about it.
/// </summary>
public static class WrittenGroup
{
    /// <summary>
    /// Canonical for display: empty segments are dropped, so doubled, leading and trailing
    /// separators do not make one group look like another.
    /// </summary>
    public static string Normalize(string groupPath)
    {
        ArgumentNullException.ThrowIfNull(groupPath);
        // For example, "/a//b/" splits into a and b and is joined back as "a/b". A path made only
        // of slashes becomes empty.
        return string.Join('/', groupPath.Split('/', StringSplitOptions.RemoveEmptyEntries));
    }
}
