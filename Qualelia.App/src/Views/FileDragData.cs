/*
 * Reads a drag's payload as files: the one local file path it carries, or whether it carries
 * several. Judged keeps the verdict on the path being dragged, because drag-over fires on every
 * pointer move and the verdict may cost a look at the file.
 */
using Avalonia.Input;
using Avalonia.Platform.Storage;

namespace Qualelia.App.Views;

/// <summary>What a drag carries, read as files.</summary>
internal static class FileDragData
{
    /// <summary>The local path of the one file dragged, or null when there is none or more than one.</summary>
    internal static string? SinglePath(IDataTransfer data) =>
        data.TryGetFiles() is [IStorageFile file] ? file.TryGetLocalPath() : null;

    /// <summary>Whether the drag carries more than one file or folder.</summary>
    internal static bool HasMany(IDataTransfer data) => data.TryGetFiles() is { Length: > 1 };

    /// <summary>One verdict per dragged path, kept until the drag leaves.</summary>
    internal sealed class Judged<T>
    {
        private string? _path;
        private T _verdict = default!;

        /// <summary>The verdict on <paramref name="path"/>: the kept one, or <paramref name="judge"/>'s for a new path.</summary>
        internal T Of(string path, Func<string, T> judge)
        {
            if (!string.Equals(_path, path, StringComparison.Ordinal))
            {
                _verdict = judge(path);
                _path = path;
            }
            return _verdict;
        }

        /// <summary>The drag left; the next one is judged afresh.</summary>
        internal void Forget()
        {
            _path = null;
            _verdict = default!;
        }
    }
}
