/*
 * What this vault remembers of a share it sent: never the key or the link, only which server holds
 * it under which id, what was shared, for whom, and its terms. Kept as one JSON record per share in
 * the reserved group .qualelia/shares, so every device that opens the vault lists it.
 */
using System.Globalization;
using System.Text.Json;

namespace Qualelia.Core.Sharing;

/// <summary>A sent share, as the vault records it.</summary>
/// <param name="Field">The field shared; empty for the whole item.</param>
/// <param name="Recipient">Who it was for, as typed; for the sender's list only, never sent.</param>
public sealed record ShareInfo(string Id, Uri Endpoint, string Title, string Field, string? Recipient, int Views, DateTimeOffset CreatedAt, DateTimeOffset ExpiresAt)
{
    /// <summary>The reserved group the records live in.</summary>
    public const string Group = ReservedGroups.Root + "/shares";

    /// <summary>The record's field.</summary>
    public const string RecordField = "share";

    internal string ToJson() => JsonSerializer.Serialize(new Dictionary<string, object?>
    {
        ["id"] = Id,
        ["endpoint"] = Endpoint.GetLeftPart(UriPartial.Authority),
        ["title"] = Title,
        ["field"] = Field,
        ["recipient"] = Recipient,
        ["views"] = Views,
        ["created"] = CreatedAt.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture),
        ["expires"] = ExpiresAt.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture),
    });

    internal static ShareInfo? TryRead(string json)
    {
        try
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            string Text(string name) => root.GetProperty(name).GetString() ?? string.Empty;
            return !ShareEndpoint.TryParseRecorded(Text("endpoint"), out var endpoint) ? null : new ShareInfo(
                Text("id"), endpoint, Text("title"), Text("field"),
                root.GetProperty("recipient").GetString(), root.GetProperty("views").GetInt32(),
                DateTimeOffset.Parse(Text("created"), CultureInfo.InvariantCulture),
                DateTimeOffset.Parse(Text("expires"), CultureInfo.InvariantCulture));
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException or FormatException)
        {
            return null;
        }
    }
}
