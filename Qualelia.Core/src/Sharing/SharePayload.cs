/*
 * What a share carries once decrypted: the item's title, when it was shared, and its fields by
 * name (username, password, url and notes are the standard four; any other is an extra field).
 * ShareCrypto seals it as JSON and reads it back; ToString leaves the values out.
 */
using System.Globalization;
using System.Text.Json;

namespace Qualelia.Core.Sharing;

/// <summary>One field of a share.</summary>
public sealed record ShareField(string Name, string Value, bool Protected)
{
    /// <summary>The names that map onto an item's own values rather than onto an extra field.</summary>
    public static readonly IReadOnlyList<string> StandardNames = ["username", "password", "url", "notes"];

    /// <summary>True for username, password, url or notes.</summary>
    public bool IsStandard => StandardNames.Contains(Name);

    public override string ToString() => $"ShareField {{ Name = {Name}, Value = (redacted), Protected = {Protected} }}";
}

/// <summary>The decrypted contents of a share.</summary>
public sealed record SharePayload(string Title, DateTimeOffset Created, IReadOnlyList<ShareField> Fields)
{
    /// <summary>The whole item (its non-empty standard values and every extra field), or only the field named <paramref name="field"/>.</summary>
    public static SharePayload Of(VaultEntry entry, IReadOnlyList<EntryField> extras, string? field, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(entry);
        var all = new List<ShareField>
        {
            new("username", entry.Username, false),
            new("password", entry.Password, true),
            new("url", entry.Url, false),
            new("notes", entry.Notes, false),
        };
        all.AddRange(extras.Select(extra => new ShareField(extra.Name, extra.Value, extra.IsProtected)));
        var kept = string.IsNullOrEmpty(field)
            ? all.Where(f => f.Value.Length > 0 || !f.IsStandard).ToList()
            : all.Where(f => f.Name == field).ToList();
        return new SharePayload(entry.Title, now, kept);
    }

    internal byte[] ToJson()
    {
        using var memory = new MemoryStream();
        using (var json = new Utf8JsonWriter(memory))
        {
            json.WriteStartObject();
            json.WriteNumber("v", 1);
            json.WriteString("title", Title);
            json.WriteString("created", Created.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
            json.WriteStartArray("fields");
            foreach (var field in Fields)
            {
                json.WriteStartObject();
                json.WriteString("name", field.Name);
                json.WriteString("value", field.Value);
                json.WriteBoolean("protected", field.Protected);
                json.WriteEndObject();
            }
            json.WriteEndArray();
            json.WriteEndObject();
        }
        return memory.ToArray();
    }

    internal static bool TryRead(byte[] json, out SharePayload payload)
    {
        payload = null;
        try
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            var fields = root.GetProperty("fields").EnumerateArray()
                .Select(f => new ShareField(f.GetProperty("name").GetString() ?? string.Empty,
                    f.GetProperty("value").GetString() ?? string.Empty, f.GetProperty("protected").GetBoolean()))
                .ToList();
            payload = new SharePayload(root.GetProperty("title").GetString() ?? string.Empty,
                DateTimeOffset.Parse(root.GetProperty("created").GetString() ?? string.Empty, CultureInfo.InvariantCulture), fields);
            return true;
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException or FormatException)
        {
            return false;
        }
    }

    public override string ToString() => $"SharePayload {{ Title = {Title}, Created = {Created:O}, Fields = {Fields.Count} }}";
}
