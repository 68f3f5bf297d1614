/*
 * A file as qualelia read it, by the SHA-256 of its bytes: whether the file still holds them, and
 * deleting it only when it does (moved aside first, checked again, then deleted, or put back).
 */
using System.Security.Cryptography;

namespace Qualelia.Core;

/// <summary>The bytes a file held when it was read, by digest.</summary>
public sealed class SourceSnapshot
{
    private readonly byte[] _digest;

    private SourceSnapshot(byte[] digest) => _digest = digest;

    /// <summary>The SHA-256 of the file's bytes; empty when it is absent or unreadable.</summary>
    public static byte[] Digest(string path)
    {
        try
        {
            using var file = File.OpenRead(path);
            return SHA256.HashData(file);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return [];
        }
    }

    /// <summary>A snapshot of <paramref name="bytes"/>, read from <paramref name="path"/>.</summary>
    public static SourceSnapshot? Take(string path, byte[] bytes)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        return bytes is null ? null : new SourceSnapshot(SHA256.HashData(bytes));
    }

    /// <summary>Whether the file still holds the bytes read.</summary>
    public bool Matches(string path) => Digest(path) is { Length: > 0 } now && now.AsSpan().SequenceEqual(_digest);

    /// <summary>Deletes the file if it still holds the bytes read.</summary>
    public SourceCleanup DeleteIfUnchanged(string path, out string? problem)
    {
        problem = null;
        if (!File.Exists(path)) return SourceCleanup.Missing;
        if (Digest(path) is not { Length: > 0 } before) return SourceCleanup.Unreadable;
        if (!before.AsSpan().SequenceEqual(_digest)) return SourceCleanup.Changed;
        // Moved aside first, so a write landing between the check and the delete is not lost.
        var aside = path + "." + Guid.NewGuid().ToString("N")[..8] + ".deleting";
        try
        {
            File.Move(path, aside);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            problem = exception.Message;
            return SourceCleanup.Unreadable;
        }
        if (Matches(aside))
        {
            File.Delete(aside);
            return SourceCleanup.Deleted;
        }
        try
        {
            File.Move(aside, path);
            return SourceCleanup.Changed;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            problem = $"it changed while qualelia deleted it and is kept as '{aside}'";
            return SourceCleanup.Stranded;
        }
    }
}
