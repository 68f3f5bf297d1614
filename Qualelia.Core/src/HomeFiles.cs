/*
 * Wraps file and folder operations so that, off Windows, files this program creates can be read
 * and written only by their owner. Whole-file writes go through AtomicFile, while streams get the
 * mode from their creation options. The mode applies only at creation, so an existing file needs
 * MakeOwnerOnly.
 */
using System.IO;
using System.Runtime.Versioning;
using Qualelia.Infrastructure;

namespace Qualelia.Core;

/// <summary>How this program puts a file under its own hand, so that off Windows a file is owner-only from the moment it is created.</summary>
internal static class HomeFiles
{
    private const UnixFileMode DefaultMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
    private const UnixFileMode OwnerOnlyFolder = UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute;

    /// <summary>Creates or replaces a file atomically, creating its folder first; the mode rides on the creation.</summary>
    internal static void Replace(string path, ReadOnlySpan<byte> contents)
    {
        // The folder gets default permissions, not owner-only; the full path gives even a bare
        // file name a parent folder.
        CreateFolder(Path.GetDirectoryName(Path.GetFullPath(path))!);
        AtomicFile.Write(path, contents, DefaultMode);
    }

    /// <summary>Stages, but commits nothing; the caller commits or abandons.</summary>
    internal static AtomicFile Stage(string path, ReadOnlySpan<byte> contents) =>
        AtomicFile.Stage(path, contents, DefaultMode);

    internal static void CreateFolder(string directory) =>
        Directory.CreateDirectory(directory);

    /// <summary>Creates a folder that is owner-only off Windows.</summary>
    internal static void CreateOwnerOnlyFolder(string directory)
    {
        // Directory.CreateDirectory with a Unix mode is not supported on Windows, hence the
        // separate branch.
        if (OperatingSystem.IsWindows())
        {
            Directory.CreateDirectory(directory);
            return;
        }
        // An existing folder is left as it is, mode included.
        Directory.CreateDirectory(directory, OwnerOnlyFolder);
    }

    /// <summary>Holds a lock file until disposed: <c>None</c> share for the duration, so a peer holding it surfaces as <c>IOException</c> for the caller to classify.</summary>
    internal static FileStream Hold(string path) =>
        new(path, AcquiredOptions(
            FileMode.OpenOrCreate, FileAccess.Write, FileShare.None));

    /// <summary>
    /// Truncates an existing file; others may read it while it is written.
    /// </summary>
    internal static FileStream Create(string path) =>
        new(path, AcquiredOptions(FileMode.Create, FileAccess.Write, FileShare.Read));

    /// <summary>Creates a file that must not exist yet; others may read it while it is written.</summary>
    internal static FileStream CreateNew(string path) =>
        new(path, AcquiredOptions(FileMode.CreateNew, FileAccess.Write, FileShare.Read));

    /// <summary>
    /// Sharing write and delete lets other appenders and deleters open the file at the same time
    /// without an IOException.
    /// </summary>
    internal static FileStream Append(string path) =>
        new(path, AcquiredOptions(FileMode.Append, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete));

    /// <summary>Resets an existing file to owner-only.</summary>
    [UnsupportedOSPlatform("windows")]
    internal static void MakeOwnerOnly(string path) =>
        File.SetUnixFileMode(path, DefaultMode);

    /// <summary>Moves a file, creating the destination's folder, without replacing a file already there.</summary>
    internal static void MoveWithoutReplacing(string source, string destination)
    {
        CreateFolder(Path.GetDirectoryName(Path.GetFullPath(destination))!);
        // With overwrite false, an existing destination makes File.Move throw rather than be
        // replaced.
        File.Move(source, destination, overwrite: false);
    }

    internal static void Delete(string path) =>
        File.Delete(path);

    internal static void DeleteFolder(string directory) =>
        Directory.Delete(directory, recursive: true);

    /// <summary>The options a file is opened with: off Windows its owner-only mode is decided at creation.</summary>
    private static FileStreamOptions AcquiredOptions(FileMode mode, FileAccess access, FileShare share)
    {
        var options = new FileStreamOptions { Mode = mode, Access = access, Share = share };
        // Setting UnixCreateMode on Windows throws, so it is set only on other systems; it has no
        // effect on a file that already exists.
        if (!OperatingSystem.IsWindows())
            options.UnixCreateMode = DefaultMode;
        return options;
    }
}
