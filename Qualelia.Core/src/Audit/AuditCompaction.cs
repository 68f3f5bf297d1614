/*
 * Compacts an audit log file in place. Under the log's write lock it reads a snapshot, verifies
 * the snapshot's chain, and plans a new file in memory: old lookups become per-day summary lines,
 * days past retention become one removal line, and a leading compaction line carries an HMAC seal.
 * The plan is verified again and staged. It is committed only after the lock is retaken and the
 * snapshot's last line is found unchanged, with any bytes appended in between carried after it.
 * TryRead and Verifies let a reader pull that seal back out of a compaction line and check it
 * against a vault key. Failures come back as refusals, except exceptions other than I/O and access
 * errors.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Audit;

/// <summary>Folds and removes the log's older history while a vault is open.</summary>
/// <remarks>
/// <para>
/// Three things happen to the lines that age out, and none of them disturbs the lines that stay.
/// </para>
/// <para>
/// Lookups more than thirty days old — <c>find_access</c>, <c>list_entry_names</c>, the extension's
/// list sweeps — are replaced by one <c>log_summary</c> per client, vault and day, so the retention
/// review stops drowning in counts of a month ago. Nothing else is folded.
/// </para>
/// <para>
/// A day that falls outside the period the log is kept for is removed. The hash of every raw line a
/// <c>log_removed</c> line replaces is sealed into it, so a verifier that recomputes those hashes
/// settles whether what was removed is the history that was there.
/// </para>
/// <para>
/// The rewritten log opens with a <c>log_compaction</c> line whose seal is an HMAC, under the vault's
/// audit checkpoint key, of the vault, the number of lines read, the hash of the last chained line
/// and a digest of the hashes of the lines that follow. A process that holds the log but not an
/// unlocked vault cannot compute it.
/// </para>
/// </remarks>
public static class AuditCompaction
{
    internal const string Method = "compaction";

    /// <remarks>
    /// The vault and the compaction fields are the last ones before the chain's tail, in this order.
    /// </remarks>
    private static ReadOnlySpan<byte> VaultPrefix => ",\"vault\":\""u8;
    private static ReadOnlySpan<byte> FieldPrefix => "\",\"compaction\":\""u8;

    // Three separators, three hashes of 64 digits and the field's closing quote.
    private static int SealWidth => 3 + 3 * 64 + 1;

    /// <summary>Folds and removes the log's older history while the vault is open.</summary>
    /// <remarks>
    /// Plans from a snapshot read under the log's lock and commits only while the file still begins
    /// with that snapshot; anything appended since is carried after the compacted lines. The keys of
    /// other vaults let the lines sealed under them verify.
    /// </remarks>
    public static AuditCompactionResult Compact(
        string path, AuditCheckpointKey key, int keepDays, DateTimeOffset now, string session,
        IReadOnlyCollection<AuditCheckpointKey>? others = null) =>
        Compact(path, key, keepDays, now, session, beforeCommit: null, others);

    /// <summary>
    /// Takes the log's write lock twice, once to read a snapshot and once to commit. Planning and
    /// staging happen between the two without the lock, so appends can land meanwhile. The
    /// beforeCommit hook runs in that gap, after staging and before the second lock.
    /// </summary>
    internal static AuditCompactionResult Compact(
        string path, AuditCheckpointKey key, int keepDays, DateTimeOffset now, string session,
        Action? beforeCommit, IReadOnlyCollection<AuditCheckpointKey>? others = null)
    {
        ArgumentNullException.ThrowIfNull(path);
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(session);
        // The vault's own key comes first. Any other key naming the same vault is dropped, so only
        // the key passed in is offered for this vault.
        IReadOnlyCollection<AuditCheckpointKey> keys =
        [
            key,
            .. (others ?? []).Where(other => !string.Equals(other.Vault, key.Vault, StringComparison.Ordinal)),
        ];

        var full = Path.GetFullPath(path);
        if (FileLocking.IsDisabled)
        {
            return AuditCompactionResult.Refused("the audit log cannot be locked: file locking is " +
                "turned off in this process (DOTNET_SYSTEM_IO_DISABLEFILELOCKING or " +
                "System.IO.DisableFileLocking), so qualelia cannot keep other processes out. Unset " +
                "it and try again.");
        }

        try
        {
            // The lock taken for the snapshot is released once the read is done. Planning works on
            // these bytes alone.
            if (!TryReadLocked(full, out var snapshot, out var refusal))
            {
                return AuditCompactionResult.Refused(refusal);
            }

            // AuditRetention clamps keepDays before planning. A clamped value of zero means
            // nothing is removed; see the cutoffs in Plan.
            var plan = Plan(full, snapshot, key, keys, AuditRetention.Clamp(keepDays), now, session);
            // A null Contents means there is nothing to write, so the plan's Result is either
            // Unchanged or a refusal.
            if (plan.Contents is not { } contents)
            {
                return plan.Result;
            }

            using var stage = HomeFiles.Stage(full, contents);
            beforeCommit?.Invoke();
            // Unlike the first lock, this one is held until the method returns, across the re-read
            // and the commit.
            using var locked = AuditLog.AcquireWriteLock(full);
            if (locked is null)
            {
                return AuditCompactionResult.Refused("the audit log is locked by another qualelia process");
            }

            // Once the lock is held the file cannot change. Anything appended between the snapshot
            // and the lock is carried verbatim after the compacted lines.
            byte[] carried;
            int lockedBytesRead;
            using (var source = new FileStream(full, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                // Finds the start of the snapshot's last line. Length - 1 skips the final
                // terminator, so the search finds the one before it. For the five-byte snapshot
                // "a\nbc\n" the search over "a\nbc" finds index 1 and through is 2. A one-line
                // snapshot gives -1 + 1 = 0.
                var through = snapshot.AsSpan(0, snapshot.Length - 1).LastIndexOf((byte)'\n') + 1;
                // A file shorter than the snapshot cannot still begin with it, and this check also
                // keeps the slices below in range.
                if (source.Length < snapshot.Length)
                {
                    return AuditCompactionResult.Refused("the audit log grew shorter while it was compacted");
                }

                // Reads from the snapshot's last line to the end of the file: that line is
                // compared, and the bytes after it are carried.
                var newer = new byte[source.Length - through];
                source.Seek(through, SeekOrigin.Begin);
                source.ReadExactly(newer);
                lockedBytesRead = newer.Length;
                // Only the snapshot's last line is compared. In the example, the first three bytes
                // read must equal "bc\n".
                if (!newer.AsSpan(0, snapshot.Length - through).SequenceEqual(snapshot.AsSpan(through)))
                {
                    return AuditCompactionResult.Refused("the audit log changed while it was compacted");
                }
                // Holds the bytes past the snapshot's end, possibly none, which follow the
                // compacted contents unchanged.
                carried = newer[(snapshot.Length - through)..];
            }

            // The committed file is the plan followed by whatever was written to the log since the
            // snapshot.
            stage.Append(carried);
            stage.Commit();
            // LockedBytesRead counts the snapshot's last line plus the carried bytes.
            return plan.Result with { LockedBytesRead = lockedBytesRead };
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Only I/O and access errors become refusals. Any other exception reaches the caller.
            return AuditCompactionResult.Refused("the audit log could not be compacted: " + exception.Message);
        }
    }

    /// <summary>Reads the seal out of a compaction line.</summary>
    /// <remarks>
    /// The line is consulted for nothing but the seal: the vault, the number of lines, the head, the
    /// digest and the MAC.
    /// </remarks>
    internal static bool TryRead(ReadOnlySpan<byte> line, out AuditSeal seal)
    {
        seal = default;
        // The chain's fixed-width tail follows the compaction field.
        if (line.Length < AuditChain.TailWidth + SealWidth)
        {
            return false;
        }

        // json is the line without the fixed tail, and it must end with the compaction field's
        // closing quote.
        var json = line[..^AuditChain.TailWidth];
        if (json[^1] is not (byte)'"')
        {
            return false;
        }
        // seals is the field value after the count: SealWidth - 1 = 195 bytes, made of a separator
        // then 64 digits, three times over, with the separators at 0, 65 and 130.
        var seals = json[^SealWidth..^1];

        // Hex yields null for text AuditChain.IsChainValue rejects, and the check below then
        // fails.
        var head = Hex(seals[1..65]);
        var digest = Hex(seals[66..130]);
        var mac = Hex(seals[131..]);
        if (seals[0] is not (byte)'.' || seals[65] is not (byte)'.' || seals[130] is not (byte)'.' ||
            head is null || digest is null || mac is null)
        {
            return false;
        }

        // The count runs back from the seal to the field's opening quote.
        var body = json[..^SealWidth];
        var digits = 0;
        // Counts ASCII digits backwards from the end of body, since the count has no fixed width.
        while (digits < body.Length && char.IsAsciiDigit((char)body[^(digits + 1)]))
        {
            digits++;
        }
        // At most 18 digits are allowed, so the count always fits a long. The digits must sit
        // directly after the field's prefix.
        if (digits > 18 || digits == 0 || !body[..^digits].EndsWith(FieldPrefix))
        {
            return false;
        }
        // The result is ignored because the digits were already checked, and eighteen or fewer
        // ASCII digits always parse.
        _ = ulong.TryParse(Encoding.ASCII.GetString(body[^digits..]), NumberStyles.None,
            CultureInfo.InvariantCulture, out var previousLines);

        // What precedes the compaction field must end with the vault field: its prefix and exactly
        // sixteen characters.
        var tail = body[..^(digits + FieldPrefix.Length)];
        if (tail.Length < VaultPrefix.Length + 16 ||
            !tail[..^16].EndsWith(VaultPrefix))
        {
            return false;
        }
        var vault = Encoding.ASCII.GetString(tail[^16..]);
        // The vault must be digits and lowercase a to f. An uppercase letter fails the read.
        if (!vault.All(static c => char.IsAsciiDigit(c) || c is >= 'a' and <= 'f'))
        {
            return false;
        }

        seal = new AuditSeal(vault, (long)previousLines, head, digest, mac);
        return true;
    }

    /// <summary>Whether a seal holds under <paramref name="key"/> — the vault's audit checkpoint key.</summary>
    internal static bool Verifies(AuditCheckpointKey key, AuditSeal seal) =>
        CryptographicOperations.FixedTimeEquals(
            Encoding.ASCII.GetBytes(Mac(key, seal.PreviousLines, seal.Head, seal.Digest)),
            Encoding.ASCII.GetBytes(seal.Mac));

    /// <summary>
    /// Computes an HMAC-SHA256 under the key's bytes of newline-separated text: a fixed version
    /// label, the vault, the line count, the head and the digest, as lowercase hex. The vault comes
    /// from the key, not the seal, so a seal made for another vault's name does not match.
    /// </summary>
    private static string Mac(AuditCheckpointKey key, long previousLines, string head, string digest) =>
        Convert.ToHexStringLower(HMACSHA256.HashData(key.Key, Encoding.UTF8.GetBytes(
            string.Create(CultureInfo.InvariantCulture,
            $"qualelia audit compaction 1\n{key.Vault}\n{previousLines}\n{head}\n{digest}"))));

    /// <summary>
    /// Refuses when another process holds the lock or the file is missing; otherwise the snapshot
    /// is the whole file.
    /// </summary>
    private static bool TryReadLocked(string path, out byte[] snapshot, out string refusal)
    {
        snapshot = [];
        refusal = string.Empty;
        using var locked = AuditLog.AcquireWriteLock(path);
        if (locked is null)
        {
            refusal = "the audit log is locked by another qualelia process";
            return false;
        }
        if (!File.Exists(path))
        {
            refusal = "there is no audit log";
            return false;
        }
        using var source = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        snapshot = new byte[source.Length];
        source.ReadExactly(snapshot);
        return true;
    }

    /// <summary>Decides the result and the contents to commit from a read of the log.</summary>
    private static Planned Plan(
        string path, byte[] snapshot, AuditCheckpointKey key, IReadOnlyCollection<AuditCheckpointKey> keys,
        int keepDays, DateTimeOffset now, string session)
    {
        if (snapshot.Length == 0)
        {
            return new Planned(new AuditCompactionResult(AuditCompactionOutcome.Unchanged, 0, 0, string.Empty), null);
        }
        // Split and the tail comparison in Compact both depend on the snapshot ending in a line
        // feed.
        if (snapshot[^1] != (byte)'\n')
        {
            return new Planned(AuditCompactionResult.Refused("the audit log ends mid-line"), null);
        }

        // Only a log that verifies under the keys at hand is rewritten.
        using (var snapshotReader = new MemoryStream(snapshot, writable: false))
        {
            // Any verdict other than Intact, or any report of newer or rewritten lines, refuses
            // the plan.
            var status = AuditChainVerifier.Verify(snapshotReader, path, keys: keys);
            if (status.Verdict != AuditChainVerdict.Intact || status.Newer > 0 || status.Rewritten)
            {
                return new Planned(AuditCompactionResult.Refused(
                    "the audit log does not verify; 'qualelia log verify' says why"), null);
            }
            if (status.Compaction is not (AuditCompactionCheck.None or AuditCompactionCheck.Verified))
            {
                // Do not compact a log sealed under a key this process does not hold.
                return new Planned(AuditCompactionResult.Refused(
                    "the audit log was sealed under the key of a vault this process does not hold"), null);
            }
        }

        var lines = Split(snapshot);
        // The last chained line's day is the latest day the log records. A log with no chained
        // line, or whose last chained line has no readable timestamp, is left unchanged.
        var last = lines.FindLastIndex(static line => line.Chained);
        if (last < 0 || lines[last].Day is not { } today)
        {
            return new Planned(new AuditCompactionResult(AuditCompactionOutcome.Unchanged, 0, 0, string.Empty), null);
        }

        // The cutoffs are strict: a line is touched only if its day comes before them. Min keeps
        // both cutoffs at or before the last chained line's day, so that day is never folded or
        // removed. With now on day D, the last chained line on D - 40 and keepDays 90, foldBefore
        // is D - 40 and removeBefore is D - 90.
        var day = DateOnly.FromDateTime(now.UtcDateTime);
        var foldBefore = Min(day.AddDays(-AuditRetention.FoldAfterDays), today);
        // DateOnly.MinValue has no earlier day, so a clamped keepDays of zero removes nothing.
        var removeBefore = keepDays == AuditRetention.Forever ? DateOnly.MinValue : Min(day.AddDays(-keepDays), today);

        bool IsRemovable(Line line) =>
            line.Chained && !IsMarker(line) && line.Day is { } lineDay && lineDay < removeBefore;

        bool IsFoldable(Line line) =>
            line.Chained && !IsRemovable(line) && line.Day is { } lineDay && lineDay < foldBefore &&
            IsLookup(line);

        // Removal wins: a line old enough to be removed is never folded.
        var removed = lines.Where(IsRemovable).ToList();
        // folded holds the lines to fold, and its count is what the result reports as folded.
        var folded = lines.Where(IsFoldable).ToList();
        if (removed.Count == 0 && folded.Count == 0)
        {
            return new Planned(new AuditCompactionResult(AuditCompactionOutcome.Unchanged, 0, 0, string.Empty), null);
        }

        // Makes one group per client label and name, vault, day, and whether the line is a browser
        // list sweep, so sweeps never share a summary with other lookups. Each group is keyed by
        // its last line, which is where its summary is written.
        var folds = folded.GroupBy(line => (line.Label, line.Name, line.Vault, line.Day, Browser: IsBrowserLookup(line)))
            .ToDictionary(static group => group.Last(), static group => group.ToList());

        // The new file is only assembled in memory and staged by the caller, so a crash anywhere
        // before the rename leaves the old file unchanged. The commit re-reads the rest of the file
        // under the lock and carries it after these bytes.
        var contents = new List<ReadOnlyMemory<byte>>();
        long contentsLength = 0;
        using var sealedLines = new Digest();
        // previous is the hash of the last chained line written so far, and stays empty until one
        // is.
        var previous = string.Empty;

        void Emit(ReadOnlyMemory<byte> bytes)
        {
            contents.Add(bytes);
            contentsLength += bytes.Length;
        }
        void EmitBytes(ReadOnlyMemory<byte> bytes, string hash)
        {
            Emit(bytes);
            sealedLines.Add(hash);
            previous = hash;
        }
        void EmitRecord(AuditRecord record, string timestamp, IReadOnlyList<Line> replaced)
        {
            // A replacement record takes the sequence of the last line it replaces. It is composed
            // with the hash of the chained line written before it, or, when nothing has been
            // written yet, with the last replaced line's own hash.
            var bytes = AuditLog.Compose(record, timestamp, replaced[^1].Inspected.Sequence,
                previous.Length > 0 ? previous : replaced[^1].Inspected.Hash,
                compaction: true, out var hash);
            EmitBytes(bytes, hash);
        }

        // The removal record comes first among the rewritten lines and carries the last removed
        // line's timestamp.
        if (removed.Count > 0)
        {
            EmitRecord(Removal(removed), removed[^1].Inspected.Timestamp, removed);
        }
        foreach (var line in lines)
        {
            // An earlier compaction line is replaced by the one written here.
            if (IsMarker(line) || IsRemovable(line))
            {
                continue;
            }
            if (IsFoldable(line))
            {
                // A fold's summary takes the place of its last line; the others go.
                if (folds.TryGetValue(line, out var group))
                {
                    EmitRecord(Summary(group), group[^1].Inspected.Timestamp, group);
                }
            }
            else if (line.Chained)
            {
                // Kept chained lines are copied verbatim, and their existing hashes enter the
                // digest.
                EmitBytes(line.Terminated, line.Inspected.Hash);
            }
            else
            {
                // A line outside the chain is copied byte for byte.
                Emit(line.Terminated);
            }
        }

        // The seal covers the snapshot's total line count, chained or not, the hash of its last
        // chained line, and the digest of every chained line written after the compaction line.
        // The MAC is computed into the record's field rather than into the seal.
        var seal = new AuditSeal(key.Vault, lines.Count, lines[last].Inspected.Hash, sealedLines.Finish(), string.Empty);
        var record = new AuditRecord
        {
            Tool = "log_compaction",
            Client = AuditClient.Unknown,
            Decision = AuditDecision.Denied,
            Method = AuditMethod.Compaction,
            Reason = "the vault's owner folded or removed older lines and sealed the rest",
            Session = session,
            Vault = key.Vault,
            Compaction = string.Create(CultureInfo.InvariantCulture,
                $"{seal.PreviousLines}.{seal.Head}.{seal.Digest}.{Mac(key, seal.PreviousLines, seal.Head, seal.Digest)}"),
        };
        // The compaction line starts its own chain at sequence 0 from the genesis value, stamped
        // with the current UTC time to the millisecond.
        var bytes = AuditLog.Compose(record,
            now.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture), 0L,
            AuditChain.Genesis, compaction: true, out _);
        // The compaction line leads and the rewritten lines follow it.
        var assembled = new byte[bytes.Length + contentsLength];
        bytes.CopyTo(assembled, 0);
        var at = bytes.Length;
        foreach (var part in contents)
        {
            part.Span.CopyTo(assembled.AsSpan(at));
            at += part.Length;
        }

        // The assembled log has to verify, its seal under this vault's key included. A plan that
        // fails it is not committed.
        using (var composed = new MemoryStream(assembled, writable: false))
        {
            // The assembled bytes go through the same verifier as the snapshot, and the new seal
            // must verify under the keys passed in. Any mismatch from composing refuses the plan
            // instead of writing it.
            var after = AuditChainVerifier.Verify(composed, path, keys: keys);
            if (after.Verdict != AuditChainVerdict.Intact || after.Compaction != AuditCompactionCheck.Verified)
            {
                return new Planned(AuditCompactionResult.Refused("the compacted log did not verify"), null);
            }
        }

        // The counts are of lines read, not lines written: three lookups folded into one summary
        // count as three.
        return new Planned(new AuditCompactionResult(AuditCompactionOutcome.Compacted,
            folded.Count, removed.Count, string.Empty), assembled);
    }

    /// <summary>Whether a line is a lookup a summary may fold.</summary>
    private static bool IsLookup(Line line) =>
        line.Tool is "list_entry_names" or "find_access" || IsBrowserLookup(line);

    /// <summary>Whether a line is one of the extension's list sweeps.</summary>
    private static bool IsBrowserLookup(Line line) =>
        string.Equals(line.Tool, "browser", StringComparison.Ordinal) &&
        string.Equals(line.Field, "list", StringComparison.Ordinal);

    /// <summary>
    /// Compaction lines from an earlier run are never removed and never copied, since the
    /// compaction line written here replaces them.
    /// </summary>
    private static bool IsMarker(Line line) =>
        line.Chained && string.Equals(line.Tool, "log_compaction", StringComparison.Ordinal);

    /// <summary>The record that stands in for lines a retention decision removed.</summary>
    private static AuditRecord Removal(IReadOnlyList<Line> removed)
    {
        // The digest runs over the removed lines' hashes in log order.
        using var hashes = new Digest();
        foreach (var line in removed)
        {
            hashes.Add(line.Inspected.Hash);
        }
        // earliest takes an earlier removal line's own from date when it has one, so repeated
        // removals widen the range instead of restarting it. Day is never null here, because only
        // lines with a day are removable.
        var earliest = removed.Min(static line => line.RemovedFrom ?? line.Day!.Value);
        var latest = removed.Max(static line => line.Day!.Value);
        // Counts carry over: an earlier removal or summary adds its recorded count, an ordinary
        // line adds one, and compaction and checkpoint lines add none.
        return new AuditRecord
        {
            Tool = "log_removed",
            Client = AuditClient.Unknown,
            Decision = AuditDecision.Denied,
            Method = AuditMethod.Expired,
            Reason = "the vault's owner removed the days older than the period the log is kept for",
            Removal = new AuditRemoval(Day(earliest), Day(latest), removed.Sum(static line => line.Requests), hashes.Finish()),
        };
    }

    /// <summary>The record that stands in for a run of identical lookups.</summary>
    private static AuditRecord Summary(IReadOnlyList<Line> group)
    {
        using var hashes = new Digest();
        foreach (var line in group)
        {
            hashes.Add(line.Inspected.Hash);
        }
        // Makes one count per tool and decision, ordered by tool name then decision. Three granted
        // find_access lines and one denied one give two entries, of three and one.
        var counts = group.GroupBy(static line => (line.Tool, line.Decision))
            .OrderBy(static kind => kind.Key.Tool, StringComparer.Ordinal).ThenBy(static kind => kind.Key.Decision)
            .Select(static kind => new AuditFoldCount(kind.Key.Tool, kind.Key.Decision, kind.Count()))
            .ToList();
        // The first line supplies the client, vault, day and start time. Every member shares the
        // grouping keys, so its client and vault stand for the group.
        var from = group[0];
        return new AuditRecord
        {
            Tool = "log_summary",
            Client = new AuditClient(from.Name, null, from.Label),
            Decision = group.Any(static line => line.Decision == AuditDecision.Granted)
                ? AuditDecision.Granted : AuditDecision.Denied,
            Method = AuditMethod.Folded,
            Reason = $"the vault's owner folded {group.Count} lookups of one day into this line",
            Vault = from.Vault,
            Summary = new AuditSummary(Day(from.Day!.Value),
                from.Inspected.Timestamp, group[^1].Inspected.Timestamp, counts, hashes.Finish()),
        };
    }

    /// <summary>
    /// Splits a snapshot into raw lines. The snapshot ends in a line feed, so every line keeps its
    /// terminator.
    /// </summary>
    private static List<Line> Split(byte[] snapshot)
    {
        var lines = new List<Line>();
        for (var start = 0; start < snapshot.Length;)
        {
            // The snapshot ends in a line feed, so IndexOf always finds one. For "a\nb\n" the
            // lines are bytes 0 to 1 and 2 to 3.
            var terminator = Array.IndexOf(snapshot, (byte)'\n', start);
            lines.Add(Classify(snapshot.AsMemory(start, terminator + 1 - start)));
            start = terminator + 1;
        }
        return lines;
    }

    /// <remarks>
    /// A chained line that does not read as JSON is carried with only what the chain says of it.
    /// </remarks>
    private static Line Classify(ReadOnlyMemory<byte> terminated)
    {
        // Inspection sees the line without its terminator, while the terminated slice is what gets
        // copied out.
        var raw = terminated[..^1];
        var inspected = AuditChain.Inspect(raw.Span);
        var line = new Line(terminated, inspected);
        // Unchained lines keep their defaults, including no day, so they are never folded or
        // removed.
        if (!line.Chained)
        {
            return line;
        }
        try
        {
            using var document = JsonDocument.Parse(raw);
            var root = document.RootElement;
            // A missing or non-object client leaves the default element, for which Text returns
            // null on every property.
            var client = root.TryGetProperty("client", out var value) && value.ValueKind == JsonValueKind.Object
                ? value : default;
            var tool = Text(root, "tool") ?? string.Empty;
            // Day comes from the chain's timestamp and must match the millisecond UTC form
            // exactly, or it stays null. Requests is zero for compaction and checkpoint lines, the
            // recorded total for summaries and removals, and one otherwise.
            return line with
            {
                Day = DateTime.TryParseExact(inspected.Timestamp, "yyyy-MM-dd'T'HH:mm:ss.fff'Z'",
                    CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                    out var instant) ? DateOnly.FromDateTime(instant) : null,
                Tool = tool,
                Field = Text(root.TryGetProperty("args", out var args) ? args : default, "field"),
                Decision = string.Equals(Text(root, "decision"), "granted", StringComparison.Ordinal)
                    ? AuditDecision.Granted : AuditDecision.Denied,
                Name = Text(client, "name"),
                Label = Text(client, "label"),
                Vault = Text(root, "vault"),
                Requests = tool switch
                {
                    "log_summary" => Counted(root, "summary"),
                    "log_removed" => Counted(root, "removed"),
                    "log_compaction" => 0,
                    _ when string.Equals(Text(root, "method"), "checkpoint", StringComparison.Ordinal) => 0,
                    _ => 1,
                },
                RemovedFrom = root.TryGetProperty("removed", out var removedProperty) &&
                    removedProperty.ValueKind == JsonValueKind.Object &&
                    DateOnly.TryParseExact(Text(removedProperty, "from"), "yyyy-MM-dd",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out var removedFrom)
                    ? removedFrom : null,
            };
        }
        catch (JsonException)
        {
            // Malformed JSON keeps only what Inspect gave. With no day, the line is copied and
            // never folded or removed.
            return line;
        }
    }

    /// <summary>
    /// A count field wins. Otherwise the entries of a counts array are summed, with each
    /// non-integer entry as zero, so counts of three and one give four. A missing or non-object
    /// property counts zero.
    /// </summary>
    private static int Counted(JsonElement root, string name)
    {
        if (!root.TryGetProperty(name, out var value) || value.ValueKind != JsonValueKind.Object)
        {
            return 0;
        }
        if (value.TryGetProperty("count", out var count) && count.TryGetInt32(out var requests))
        {
            return requests;
        }
        return value.TryGetProperty("counts", out var counts) && counts.ValueKind == JsonValueKind.Array
            ? counts.EnumerateArray().Sum(static kind =>
                kind.TryGetProperty("count", out var each) && each.TryGetInt32(out var requests) ? requests : 0)
            : 0;
    }

    /// <summary>
    /// A default JsonElement is not an object, so an absent parent can be passed and gives null.
    /// </summary>
    private static string? Text(JsonElement parent, string name) =>
        parent.ValueKind == JsonValueKind.Object && parent.TryGetProperty(name, out var value) &&
        value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    private static DateOnly Min(DateOnly a, DateOnly b) => a < b ? a : b;

    private static string Day(DateOnly day) => day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Returns the text only if AuditChain.IsChainValue accepts it, otherwise null.
    /// </summary>
    private static string? Hex(ReadOnlySpan<byte> bytes)
    {
        var text = Encoding.ASCII.GetString(bytes);
        return AuditChain.IsChainValue(text) ? text : null;
    }

    /// <summary>
    /// A SHA-256 over a run of line hashes, one per line.
    /// </summary>
    internal sealed class Digest : IDisposable
    {
        /// <summary>
        /// Each Digest owns one incremental SHA-256, which is disposed along with it.
        /// </summary>
        private readonly IncrementalHash _hash =
            IncrementalHash.CreateHash(HashAlgorithmName.SHA256);

        /// <summary>
        /// Each hash is appended with a trailing line feed, so the digest of hashes h1 and h2 is
        /// the SHA-256 of "h1\nh2\n".
        /// </summary>
        internal void Add(string lineHash) => _hash.AppendData(Encoding.ASCII.GetBytes(lineHash + "\n"));

        /// <summary>
        /// Returns lowercase hex and resets the hash, so a later call digests only hashes added
        /// after this one.
        /// </summary>
        internal string Finish() => Convert.ToHexStringLower(_hash.GetHashAndReset());

        public void Dispose() => _hash.Dispose();
    }

    /// <param name="Contents">What to commit in place of the file (<see langword="null"/> when nothing changes or the plan is refused).</param>
    private readonly record struct Planned(AuditCompactionResult Result, byte[]? Contents);

    /// <param name="Terminated">The line exactly as it sits on disk, its terminator included.</param>
    private sealed record Line(ReadOnlyMemory<byte> Terminated, AuditLine Inspected)
    {
        /// <summary>
        /// Only chained lines take part in folding, removal, the seal's digest and its head.
        /// </summary>
        internal bool Chained => Inspected.Kind == AuditLineKind.Chained;

        /// <summary>
        /// Null when the timestamp or the JSON did not read, and such a line is never folded or
        /// removed.
        /// </summary>
        internal DateOnly? Day { get; init; }

        internal string Tool { get; init; } = string.Empty;

        internal string? Field { get; init; }

        internal AuditDecision Decision { get; init; }

        internal string? Name { get; init; }

        internal string? Label { get; init; }

        internal string? Vault { get; init; }

        /// <summary>
        /// Defaults to one. Classify sets zero for compaction and checkpoint lines and carries the
        /// recorded totals of summaries and removals.
        /// </summary>
        internal int Requests { get; init; } = 1;

        internal DateOnly? RemovedFrom { get; init; }
    }
}
