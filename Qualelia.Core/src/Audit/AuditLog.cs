/*
 * The audit log: one file of hash-chained JSON lines, appended to under a lock file that every
 * qualelia process takes, so two writers never fork the chain. Each line carries the schema, its
 * sequence number and its UTC timestamp first, then the record's fields in snake_case, then the
 * chain's tail. Every append reports its end through AppendFinished; TryCheckpoint appends a
 * checkpoint the vault's key signs.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Qualelia.Core.Audit;

/// <summary>One vault session's audit log file.</summary>
public sealed class AuditLog
{
    /// <summary>How long an append waits for another process's lock.</summary>
    private static readonly TimeSpan LockWait = TimeSpan.FromSeconds(5);

    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.SnakeCaseLower) },
    };

    private readonly TimeProvider _clock;
    private readonly Lock _gate = new();

    public AuditLog(string path, TimeProvider? clock = null)
    {
        ArgumentNullException.ThrowIfNull(path);
        Path = path;
        _clock = clock ?? TimeProvider.System;
    }

    public string Path { get; }

    /// <summary>Raised after every append with null, or with why the line could not be written.</summary>
    public event Action<string?>? AppendFinished;

    /// <summary>Whether the log can be opened for appending now.</summary>
    public bool CanOpen()
    {
        try
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path))!);
            using var stream = HomeFiles.Append(Path);
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>Appends <paramref name="record"/> as the chain's next line; false, with the reason, when it could not be written.</summary>
    public bool TryAppend(AuditRecord record, out string failure)
    {
        ArgumentNullException.ThrowIfNull(record);
        return TryAppend((_, _) => record, out failure);
    }

    /// <summary>Appends a checkpoint signed with <paramref name="key"/> over the chain so far.</summary>
    public bool TryCheckpoint(AuditCheckpointKey key, string session, out string failure)
    {
        ArgumentNullException.ThrowIfNull(key);
        return TryAppend((sequence, previous) => AuditCheckpoint.Record(key, session, sequence, previous), out failure);
    }

    private bool TryAppend(Func<long, string, AuditRecord> record, out string failure)
    {
        string? failed = null;
        try
        {
            using (_gate.EnterScope())
            {
                using var locked = WaitForLock();
                if (locked is null)
                {
                    failed = "the audit log is locked by another qualelia process";
                }
                else
                {
                    var (sequence, previous) = Head(Path);
                    var timestamp = _clock.GetUtcNow().UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
                    var line = Compose(record(sequence, previous), timestamp, sequence, previous, compaction: false, out _);
                    using var stream = HomeFiles.Append(Path);
                    stream.Write(line);
                    stream.Flush(flushToDisk: true);
                }
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            failed = exception.Message;
        }

        failure = failed ?? string.Empty;
        AppendFinished?.Invoke(failed);
        return failed is null;
    }

    private IDisposable? WaitForLock()
    {
        var until = DateTime.UtcNow + LockWait;
        while (true)
        {
            if (AcquireWriteLock(Path) is { } locked)
            {
                return locked;
            }

            if (DateTime.UtcNow > until)
            {
                return null;
            }

            Thread.Sleep(20);
        }
    }

    /// <summary>The lock every writer of the log at <paramref name="path"/> holds while it writes; null while another holds it.</summary>
    public static IDisposable? AcquireWriteLock(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        try
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path))!);
            return new FileStream(path + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException)
        {
            return null;
        }
    }

    /// <summary>
    /// One line of the log, line feed included: <paramref name="record"/> at <paramref name="sequence"/>, chained after
    /// <paramref name="previous"/>. Only a compaction writes the summary, removal and compaction fields.
    /// </summary>
    public static byte[] Compose(AuditRecord record, string timestamp, long sequence, string previous, bool compaction, out string hash)
    {
        ArgumentNullException.ThrowIfNull(record);
        if (!compaction && (record.Summary is not null || record.Removal is not null || record.Compaction is not null))
        {
            throw new ArgumentException("only a compaction writes summary, removal and compaction lines", nameof(record));
        }

        var fields = JsonSerializer.SerializeToUtf8Bytes(record, Options);
        var head = Encoding.UTF8.GetBytes(string.Create(CultureInfo.InvariantCulture,
            $"{{\"schema\":{AuditRecord.SchemaVersion},\"seq\":{sequence},\"ts\":{JsonSerializer.Serialize(timestamp)},"));
        // The record's own braces give way to the head's opening one and the tail's closing one.
        byte[] body = [.. head, .. fields.AsSpan(1, fields.Length - 2)];
        hash = AuditChain.HashOf(previous, body);
        return [.. body, .. AuditChain.Tail(previous, hash), (byte)'\n'];
    }

    /// <summary>The sequence the next line takes and the hash it chains after.</summary>
    private static (long Sequence, string Previous) Head(string path)
    {
        if (!File.Exists(path))
        {
            return (0, AuditChain.Genesis);
        }

        var bytes = File.ReadAllBytes(path);
        var end = bytes.Length > 0 && bytes[^1] == '\n' ? bytes.Length - 1 : bytes.Length;
        while (end > 0)
        {
            var start = Array.LastIndexOf(bytes, (byte)'\n', end - 1) + 1;
            if (end > start && AuditChain.Inspect(bytes.AsSpan(start, end - start)) is { Kind: AuditLineKind.Chained } line)
            {
                return (line.Sequence + 1, line.Hash);
            }

            end = start - 1;
        }

        return (0, AuditChain.Genesis);
    }
}
