/*
 * Small file-system helpers for vault files: creating the folder a vault goes into, and the
 * digest and facts a save compares to see whether another program changed the file.
 */
using System.Security.Cryptography;

namespace Qualelia.Core;

/// <summary>Folders and file facts for vault files.</summary>
public static class VaultFiles
{
    /// <summary>Creates <paramref name="path"/> and its parents; owner-only (0700 on Unix) when asked.</summary>
    public static void CreateDirectory(string path, bool ownerOnly)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        if (ownerOnly && !OperatingSystem.IsWindows())
            Directory.CreateDirectory(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        else
            Directory.CreateDirectory(path);
    }

    /// <summary>The SHA-256 of the file's bytes, or null when it is absent.</summary>
    internal static byte[]? Digest(string path)
    {
        try
        {
            using var file = File.OpenRead(path);
            return SHA256.HashData(file);
        }
        catch (FileNotFoundException)
        {
            return null;
        }
        catch (DirectoryNotFoundException)
        {
            return null;
        }
    }

    /// <summary>The file's path, length and modification time, or null when it is absent.</summary>
    public static VaultFileFacts? Facts(string path)
    {
        var info = new FileInfo(path);
        return info.Exists ? new VaultFileFacts(info.FullName, info.Length, info.LastWriteTimeUtc) : null;
    }
}
