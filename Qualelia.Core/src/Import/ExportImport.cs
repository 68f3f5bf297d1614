/*
 * Picks the reader for a file and runs it over one open stream in two steps. Recognized reads at
 * most StartBytes from the start and asks the readers in list order, and the first to claim the
 * file wins. Read then checks the size against that reader's limit, rewinds, and reads the whole
 * file into one buffer sized from the length seen at opening. Recognize stops after the first step
 * and answers null on I/O failure, while Open does both and reports failure as VaultException.
 * Both buffers are zeroed after use, since they hold the export's contents.
 */
using System.Security.Cryptography;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Import;

/// <summary>
/// Finding and reading the export a file is.
/// </summary>
public static class ExportImport
{
    /// <summary>
    /// The most of a file read before it is known what it is.
    /// </summary>
    public const int StartBytes = 4 * 1024;

    /// <summary>
    /// The readers a desktop offers, in the order they are tried.
    /// </summary>
    public static IReadOnlyList<IExportReader> Readers { get; } =
    [
        new BitwardenJsonReader(),
        new OnePassword1PuxReader(),
        new LastPassCsvReader(),
        new OnePasswordCsvReader(),
        new KeePassXcCsvReader(),
    ];

    /// <summary>
    /// Which of the <paramref name="readers"/> claims the file at <paramref name="path"/>, <c>null</c>
    /// if none does or the file cannot be read.
    /// </summary>
    public static IExportReader? Recognize(string path, IReadOnlyList<IExportReader> readers)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        ArgumentNullException.ThrowIfNull(readers);
        // Only the file name, without its directory, is handed to readers and used in messages.
        string full = Path.GetFullPath(path);
        try
        {
            using FileStream stream = new(full, FileMode.Open, FileAccess.Read, FileShare.Read);
            return Recognized(stream, Path.GetFileName(full), readers);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // A missing file, one that cannot be opened, or a failed read all come out as no
            // reader rather than an error.
            return null;
        }
    }

    /// <summary>
    /// The first of the <paramref name="readers"/> that recognizes the file by its
    /// <paramref name="fileName"/> and its first bytes, <c>null</c> when none does.
    /// </summary>
    private static IExportReader? Recognized(FileStream stream, string fileName, IReadOnlyList<IExportReader> readers)
    {
        // Always StartBytes long, but readers see only what was read: a 100-byte file gives them a
        // 100-byte span.
        byte[] start = new byte[StartBytes];
        try
        {
            // Keeps reading until the buffer is full or the file ends, so a short file is no error
            // and a single partial read does not cut the start short.
            int read = stream.ReadAtLeast(start, start.Length, throwOnEndOfStream: false);
            foreach (IExportReader reader in readers)
            {
                if (reader.Recognizes(fileName, start.AsSpan(0, read)))
                {
                    return reader;
                }
            }
            return null;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(start);
        }
    }

    /// <summary>
    /// The export at <paramref name="path"/>, read by the first of the <paramref name="readers"/> that
    /// recognizes it, <c>null</c> when none of them does.
    /// </summary>
    /// <exception cref="VaultException">
    /// The file cannot be opened, is larger than its reader will read, changes while it is being read,
    /// or is one the reader recognized but failed to read.
    /// </exception>
    public static ExportSource? Open(string path, IReadOnlyList<IExportReader> readers)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        ArgumentNullException.ThrowIfNull(readers);
        // With no readers nothing is opened, so even a missing file gives null here rather than a
        // VaultException.
        if (readers.Count == 0)
        {
            return null;
        }
        string full = Path.GetFullPath(path);
        string name = Path.GetFileName(full);
        try
        {
            using FileStream stream = new(full, FileMode.Open, FileAccess.Read, FileShare.Read);
            // Recognized leaves the stream past the first bytes; Read sets the position back to 0
            // before reading everything.
            IExportReader? reader = Recognized(stream, name, readers);
            return reader is null ? null : Read(stream, name, reader);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Only I/O and access failures are wrapped here; a VaultException thrown by Read
            // passes through with its own message.
            throw new VaultException(name + " could not be read: " + exception.Message);
        }
    }

    /// <summary>
    /// The whole of <paramref name="stream"/>, read by <paramref name="reader"/>, a refusal where the
    /// stream is too large, grows while it is read, or the reader fails.
    /// </summary>
    private static ExportSource Read(FileStream stream, string fileName, IExportReader reader)
    {
        // Checked before the buffer is made, so a file over the limit is refused without
        // allocating its size.
        if (stream.Length > reader.MaximumBytes)
        {
            throw new VaultException($"{fileName} is larger than {new EntryAttachment(fileName, reader.MaximumBytes).SizeText}, the most qualelia reads of a {reader.Format} export.");
        }
        stream.Position = 0;
        // One byte past the stream's length at the moment of opening, so a read that stops at the end
        // of that buffer can only have stopped at the end of the file.
        byte[] buffer = new byte[(int)stream.Length + 1];
        try
        {
            // For a 500-byte file the buffer holds 501 bytes; reading all 501 means the file grew
            // after it was opened.
            int read = stream.ReadAtLeast(buffer, buffer.Length, throwOnEndOfStream: false);
            if (read == buffer.Length)
            {
                throw new VaultException(fileName + " changed while qualelia read it. Export it again, or wait until it is written.");
            }
            ExportContents contents;
            try
            {
                contents = reader.Read(buffer.AsSpan(0, read));
            }
            catch (ExportFormatException exception)
            {
                // Format refusals keep their message, so the user sees which rule failed, such as
                // a header with no needed column.
                throw new VaultException($"{fileName} is not a {reader.Format} export qualelia reads: {exception.Message}");
            }
            catch (Exception exception) when (exception is not OutOfMemoryException)
            {
                // Any other failure is reported without its message; only OutOfMemoryException
                // escapes uncaught.
                throw new VaultException(fileName + " could not be read as a " + reader.Format + " export.");
            }
            return new ExportSource(fileName, reader.Format, contents);
        }
        finally
        {
            // Cleared in finally, whether the reader returned, refused or threw.
            CryptographicOperations.ZeroMemory(buffer);
        }
    }
}
