/*
 * Walks up from a path to the nearest folder holding a .git directory or file.
 */
namespace Qualelia.Core;

/// <summary>Where a repository begins.</summary>
public static class GitRepository
{
    /// <summary>The repository containing <paramref name="path"/>, found by the `.git` it carries — a directory, or the file a submodule or worktree leaves in its place — walking up until one
    /// is found or the root has been passed. `null` outside every one.</summary>
    public static string? Find(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        // The walk starts at the path's parent: for /a/b/c.txt it tries /a/b, /a, then /, and it
        // ends when GetDirectoryName returns null past the root.
        for (var directory = Path.GetDirectoryName(path); !string.IsNullOrEmpty(directory); directory = Path.GetDirectoryName(directory))
            if (Directory.Exists(Path.Combine(directory, ".git")) || File.Exists(Path.Combine(directory, ".git")))
                return directory;
        return null;
    }
}
