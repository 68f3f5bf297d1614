/*
 * Writes a file whole or not at all: the contents go to a temporary file beside the target,
 * created with the given mode off Windows, and Commit renames it over the target. Disposing an
 * uncommitted stage deletes the temporary file, so an abandoned write leaves the target as it was.
 */
namespace Qualelia.Infrastructure;

/// <summary>A staged replacement of one file, committed by a rename.</summary>
public sealed class AtomicFile : IDisposable
{
    private readonly string _target;
    private readonly string _temporary;
    private FileStream? _stream;

    private AtomicFile(string target, UnixFileMode mode)
    {
        _target = Path.GetFullPath(target);
        _temporary = Path.Combine(Path.GetDirectoryName(_target)!, $".{Path.GetFileName(_target)}.{Guid.NewGuid():N}.tmp");
        var options = new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write, Share = FileShare.None };
        if (!OperatingSystem.IsWindows())
            options.UnixCreateMode = mode;
        _stream = new FileStream(_temporary, options);
    }

    /// <summary>Creates or replaces <paramref name="path"/> with <paramref name="contents"/> in one step.</summary>
    public static void Write(string path, ReadOnlySpan<byte> contents, UnixFileMode mode)
    {
        using var stage = Stage(path, contents, mode);
        stage.Commit();
    }

    /// <summary>Writes <paramref name="contents"/> to a temporary file; nothing reaches the target until <see cref="Commit"/>.</summary>
    public static AtomicFile Stage(string path, ReadOnlySpan<byte> contents, UnixFileMode mode)
    {
        var stage = new AtomicFile(path, mode);
        try
        {
            stage.Append(contents);
            return stage;
        }
        catch
        {
            stage.Dispose();
            throw;
        }
    }

    /// <summary>Adds bytes after those staged so far.</summary>
    public void Append(ReadOnlySpan<byte> contents) =>
        (_stream ?? throw new ObjectDisposedException(nameof(AtomicFile))).Write(contents);

    /// <summary>Flushes the staged bytes to disk and renames them over the target.</summary>
    public void Commit()
    {
        var stream = _stream ?? throw new ObjectDisposedException(nameof(AtomicFile));
        stream.Flush(flushToDisk: true);
        stream.Dispose();
        _stream = null;
        File.Move(_temporary, _target, overwrite: true);
    }

    public void Dispose()
    {
        if (_stream is null)
            return;
        _stream.Dispose();
        _stream = null;
        File.Delete(_temporary);
    }
}
