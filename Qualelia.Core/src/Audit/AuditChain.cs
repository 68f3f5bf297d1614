/*
 * The shape of one hash-chained audit line. A chained line is one JSON object whose last two
 * fields, "prev" and "hash", take exactly 149 bytes: the hash of the line before it and its own,
 * each 64 lowercase hex digits. A line's hash is the SHA-256 of the hash before it, a line feed,
 * and the line's bytes up to where "prev" begins. Inspect reads what a line says of itself; the
 * verifier checks it.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Qualelia.Core.Audit;

/// <summary>The audit log's hash chain.</summary>
public static class AuditChain
{
    /// <summary>The width of a chained line's tail: <c>,"prev":"…","hash":"…"}</c>.</summary>
    internal const int TailWidth = 149;

    /// <summary>What the first line of a chain names as the line before it.</summary>
    public static string Genesis { get; } = new('0', 64);

    private static ReadOnlySpan<byte> PrevPrefix => ",\"prev\":\""u8;
    private static ReadOnlySpan<byte> HashPrefix => "\",\"hash\":\""u8;
    private static ReadOnlySpan<byte> End => "\"}"u8;

    /// <summary>Whether <paramref name="text"/> is a chain value: 64 lowercase hex digits.</summary>
    public static bool IsChainValue(string text) =>
        text is { Length: 64 } && text.All(static c => char.IsAsciiDigit(c) || c is >= 'a' and <= 'f');

    /// <summary>The hash a line with <paramref name="body"/> (its bytes before the tail) has after <paramref name="previous"/>.</summary>
    internal static string HashOf(string previous, ReadOnlySpan<byte> body)
    {
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        hash.AppendData(Encoding.ASCII.GetBytes(previous + "\n"));
        hash.AppendData(body);
        return Convert.ToHexStringLower(hash.GetHashAndReset());
    }

    /// <summary>The tail that closes a line.</summary>
    internal static byte[] Tail(string previous, string hash) =>
        [.. PrevPrefix, .. Encoding.ASCII.GetBytes(previous), .. HashPrefix, .. Encoding.ASCII.GetBytes(hash), .. End];

    /// <summary>What one line, without its line feed, says of itself.</summary>
    internal static AuditLine Inspect(ReadOnlySpan<byte> line)
    {
        var shaped = line.Length > TailWidth && line[^TailWidth..].StartsWith(PrevPrefix)
            && line[^(TailWidth - PrevPrefix.Length - 64)..].StartsWith(HashPrefix) && line[^2..].SequenceEqual(End);
        var previous = shaped ? Encoding.ASCII.GetString(line.Slice(line.Length - TailWidth + PrevPrefix.Length, 64)) : string.Empty;
        var hash = shaped ? Encoding.ASCII.GetString(line.Slice(line.Length - 66, 64)) : string.Empty;
        try
        {
            var reader = new Utf8JsonReader(line);
            using var document = JsonDocument.ParseValue(ref reader);
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("schema", out var schema) || !schema.TryGetInt32(out var version))
            {
                return new AuditLine(AuditLineKind.Foreign, hash, previous, 0, string.Empty);
            }

            var sequence = root.TryGetProperty("seq", out var seq) && seq.TryGetInt64(out var number) ? number : 0;
            var timestamp = root.TryGetProperty("ts", out var ts) && ts.ValueKind == JsonValueKind.String ? ts.GetString()! : string.Empty;
            var kind = version > AuditRecord.SchemaVersion ? AuditLineKind.Newer
                : shaped && IsChainValue(previous) && IsChainValue(hash) ? AuditLineKind.Chained
                : AuditLineKind.Torn;
            return new AuditLine(kind, hash, previous, sequence, timestamp);
        }
        catch (JsonException)
        {
            // One of ours cut short or damaged, or something else entirely.
            return new AuditLine(line.StartsWith("{\"schema\":"u8) ? AuditLineKind.Torn : AuditLineKind.Foreign, hash, previous, 0, string.Empty);
        }
    }
}
