/*
 * Records one project/environment pair an entry belongs to, and renders it as display text either
 * as the bare environment or as a sanitized project/environment path.
 */
using Qualelia.Core;

namespace Qualelia.Core;

/// <summary>
/// One project/environment label a workspace entry carries.
/// </summary>
public sealed record ProjectMembership(string Project, string Environment)
{
    public override string ToString()
    {
        return $"{Project}/{Environment}";
    }

    public string ShownFrom(string openProject)
    {
        ArgumentNullException.ThrowIfNull(openProject);
        // Within the open project only the environment is shown; elsewhere, the full pair.
        return string.Equals(Project, openProject, StringComparison.Ordinal)
            ? EntryNameSanitizer.Sanitize(Environment).Text
            : EntryNameSanitizer.SanitizePath(ToString()).Text;
    }
}
