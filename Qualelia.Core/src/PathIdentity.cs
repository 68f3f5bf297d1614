/*
 * Tells whether two paths name one file: both are made full, their links followed to the final
 * target, and then compared the way the platform's file system compares names (without case on
 * Windows and macOS, with case elsewhere).
 */
namespace Qualelia.Core;

/// <summary>Path comparison as the file system sees it.</summary>
public static class PathIdentity
{
    /// <summary>How this platform's file system compares names.</summary>
    public static StringComparison Comparison { get; } =
        OperatingSystem.IsWindows() || OperatingSystem.IsMacOS() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

    /// <summary>The full path with links followed; a path that cannot be resolved stays full but unresolved.</summary>
    public static string Canonical(string path)
    {
        string full = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
        try
        {
            FileSystemInfo info = Directory.Exists(full) ? new DirectoryInfo(full) : new FileInfo(full);
            if (info.ResolveLinkTarget(returnFinalTarget: true) is { } target)
                return Path.TrimEndingDirectorySeparator(Path.GetFullPath(target.FullName));
            // A link in a parent folder is followed by resolving the parent.
            if (Path.GetDirectoryName(full) is { } parent && !string.Equals(parent, full, StringComparison.Ordinal))
                return Path.Combine(Canonical(parent), Path.GetFileName(full));
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
        {
        }
        return full;
    }

    public static bool SameFile(string left, string right) =>
        string.Equals(Canonical(left), Canonical(right), Comparison);
}
