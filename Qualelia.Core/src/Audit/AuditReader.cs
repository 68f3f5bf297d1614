/*
 * Reads the audit log's lines for display: each chained line becomes one entry with when it was
 * written, what was asked, by whom, and how it was decided. Lines that do not read as the log's own
 * are counted and passed over.
 */
using System.Text.Json;

namespace Qualelia.Core.Audit;

/// <summary>One line of the audit log as the Activity window lists it; <see cref="Line"/> is 1-based.</summary>
public sealed record AuditEntry(int Line, long Sequence, string Timestamp, string Tool, AuditDecision Decision, string Method, string Reason)
{
    public string? Client { get; init; }
    public string? Label { get; init; }
    public string? Entry { get; init; }
    public string? Vault { get; init; }
}

/// <summary>Reads the audit log's entries.</summary>
public static class AuditReader
{
    /// <summary>The entries of the log at <paramref name="path"/>, and how many lines did not read; false, with the cause, when the file cannot be read.</summary>
    public static bool TryRead(string path, out IReadOnlyList<AuditEntry> entries, out int unreadable, out string cause)
    {
        entries = [];
        unreadable = 0;
        cause = string.Empty;
        byte[] bytes;
        try
        {
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            bytes = copy.ToArray();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            cause = exception.Message;
            return false;
        }

        var read = new List<AuditEntry>();
        var number = 0;
        foreach (var line in ((ReadOnlyMemory<byte>)bytes).Split())
        {
            number++;
            if (line.Length == 0)
            {
                continue;
            }

            var inspected = AuditChain.Inspect(line.Span);
            if (inspected.Kind != AuditLineKind.Chained)
            {
                unreadable++;
                continue;
            }

            using var document = JsonDocument.Parse(line);
            var root = document.RootElement;
            var client = root.TryGetProperty("client", out var value) && value.ValueKind == JsonValueKind.Object ? value : default;
            var args = root.TryGetProperty("args", out var given) && given.ValueKind == JsonValueKind.Object ? given : default;
            read.Add(new AuditEntry(number, inspected.Sequence, inspected.Timestamp, Text(root, "tool") ?? string.Empty,
                Text(root, "decision") == "granted" ? AuditDecision.Granted : AuditDecision.Denied,
                Text(root, "method") ?? string.Empty, Text(root, "reason") ?? string.Empty)
            {
                Client = Text(client, "name"),
                Label = Text(client, "label"),
                Entry = Text(args, "entry"),
                Vault = Text(root, "vault"),
            });
        }

        entries = read;
        return true;
    }

    private static IEnumerable<ReadOnlyMemory<byte>> Split(this ReadOnlyMemory<byte> bytes)
    {
        for (var start = 0; start < bytes.Length;)
        {
            var end = bytes.Span[start..].IndexOf((byte)'\n');
            var length = end < 0 ? bytes.Length - start : end;
            yield return bytes.Slice(start, length);
            start += length + 1;
        }
    }

    private static string? Text(JsonElement parent, string name) =>
        parent.ValueKind == JsonValueKind.Object && parent.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
}
