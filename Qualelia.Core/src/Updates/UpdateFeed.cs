/*
 * The feed file the release workflow publishes as latest.json: the newest version and, if it says
 * anything, what changed, e.g. {"version": "1.2.0", "notes": "Faster unlock."}. TryRead refuses
 * anything else; IsOfferedTo says whether that version is newer than the running one.
 */
using System.Text.Json;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Updates;

/// <summary>What the release feed offers.</summary>
public sealed class UpdateFeed
{
    private UpdateFeed(SemanticVersion version, string? notes)
    {
        Version = version;
        Notes = notes;
    }

    /// <summary>The version the feed offers.</summary>
    public SemanticVersion Version { get; }

    /// <summary>What changed, as the feed words it.</summary>
    public string? Notes { get; }

    /// <summary>Whether a copy running <paramref name="running"/> should take this version.</summary>
    public bool IsOfferedTo(SemanticVersion running) => Version.CompareTo(running) > 0;

    /// <summary>Reads a published feed; false for anything that is not one.</summary>
    public static bool TryRead(byte[] published, out UpdateFeed feed)
    {
        feed = null!;
        try
        {
            using JsonDocument document = JsonDocument.Parse(published);
            JsonElement root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("version", out JsonElement version) || version.ValueKind != JsonValueKind.String
                || !SemanticVersion.TryParse(version.GetString(), out SemanticVersion parsed))
            {
                return false;
            }
            string? notes = root.TryGetProperty("notes", out JsonElement text) && text.ValueKind == JsonValueKind.String
                ? text.GetString() : null;
            feed = new UpdateFeed(parsed, string.IsNullOrWhiteSpace(notes) ? null : notes);
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
    }
}
