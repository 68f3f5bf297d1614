/*
 * The text of a kp:// reference: "kp://env/<project>/<profile>/<key>" for a project variable,
 * "kp://item/<group path>/<title>/<field>" for an entry's field, each part escaped for a URI.
 */
namespace Qualelia.Core;

/// <summary>Renders references as kp:// text.</summary>
public static class KpReferences
{
    public const string Scheme = "kp://";

    public static string For(string project, string profile, string key) =>
        $"{Scheme}env/{Uri.EscapeDataString(project)}/{Uri.EscapeDataString(profile)}/{Uri.EscapeDataString(key)}";

    public static string For(EntryName entry, string field) =>
        $"{Scheme}item/{string.Join('/', (entry.GroupPath.Length == 0 ? [entry.Title] : entry.GroupPath.Split('/').Append(entry.Title)).Select(Uri.EscapeDataString))}/{Uri.EscapeDataString(field)}";
}
