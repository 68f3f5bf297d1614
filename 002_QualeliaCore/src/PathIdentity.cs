/*
 * How qualelia compares file paths: the full path with links resolved, compared without case where
 * the file system ignores it (Windows and macOS) and with case elsewhere.
 */
namespace Qualelia.Core;

/// <summary>Path comparison as the platform's file system does it.</summary>
public static class PathIdentity
{
    /// <summary>How two paths compare on this platform.</summary>
    public static StringComparison Comparison { get; } =
        OperatingSystem.IsWindows() || OperatingSystem.IsMacOS() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

    /// <summary>The full path with its final link resolved, or the full path where it cannot be.</summary>
    public static string Canonical(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        var full = Path.GetFullPath(path);
        try
        {
            return File.ResolveLinkTarget(full, returnFinalTarget: true) is { } target ? Path.GetFullPath(target.FullName) : full;
        }
        catch (IOException)
        {
            return full;
        }
    }

    /// <summary>Whether the two paths name one file.</summary>
    public static bool SameFile(string one, string other) => string.Equals(Canonical(one), Canonical(other), Comparison);
}
