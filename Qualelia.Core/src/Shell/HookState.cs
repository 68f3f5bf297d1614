/*
 * Carries a small state between shell hook commands as a version prefix followed by unpadded
 * base64url JSON. Encode writes every field and Parse reads them back. Parse never throws on bad
 * text and returns Empty instead. It also filters what it reads: text fields must be strings,
 * flags must be a literal true, and loaded names must be strings that ShellExport.IsRefused does
 * not turn away. Because of this filtering, a round trip can drop loaded names that the writer
 * included.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Qualelia.Core.Shell;

/// <summary>
/// What a shell hook carries from one command to the next — every field is optional and
/// <see cref="Empty"/> leaves them all out. It travels as a versioned, base64url-encoded JSON payload;
/// a text that cannot be read parses to <see cref="Empty"/>, and loaded names that
/// <see cref="ShellExport.IsRefused"/> turns away are dropped when read.
/// </summary>
public sealed record HookState
{
    /// <summary> The longest encoded text <see cref="Parse"/> reads. </summary>
    public const int MaximumLength = 16384;

    /// <summary> A field's value for "nothing chosen". </summary>
    public const string None = "none";

    /// <summary> The prefix that names the encoding's version. </summary>
    const string _version = "v1.";

    public string? Folder { get; init; }

    public string? Vault { get; init; }

    public string? Project { get; init; }

    public string? Stage { get; init; }

    public string? Chosen { get; init; }

    /// <summary>
    /// Defaults to an empty list, so Encode always writes an array and Empty encodes to an object
    /// with an empty list and two false flags.
    /// </summary>
    public IReadOnlyList<string> Loaded { get; init; } = [];

    public bool Declined { get; init; }

    public bool Noted { get; init; }

    /// <summary> The state with every field left out — what a text that cannot be read parses to. </summary>
    public static HookState Empty { get; } = new();

    /// <summary>
    /// This state as the version prefix followed by base64url JSON without padding. Absent text fields
    /// are left out; the loaded list and both flags are always written.
    /// </summary>
    public string Encode()
    {
        using var stream = new MemoryStream();
        // The writer is disposed in its own block, which flushes it before the stream's bytes are
        // read below. Without this, the array could be incomplete.
        using (var writer = new Utf8JsonWriter(stream))
        {
            writer.WriteStartObject();
            Write(writer, "folder", Folder);
            Write(writer, "vault", Vault);
            Write(writer, "project", Project);
            Write(writer, "stage", Stage);
            Write(writer, "chosen", Chosen);
            writer.WriteStartArray("loaded");
            foreach (var name in Loaded)
            {
                writer.WriteStringValue(name);
            }
            writer.WriteEndArray();
            writer.WriteBoolean("declined", Declined);
            writer.WriteBoolean("noted", Noted);
            writer.WriteEndObject();
        }
        // Standard base64 becomes base64url here. For example, 4 bytes encode to 8 characters
        // ending in two padding marks, which are trimmed to 6. Plus and slash become dash and
        // underscore.
        return _version + Convert.ToBase64String(stream.ToArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    /// <summary>
    /// The state of an encoded text — <see cref="Empty"/> unless it carries this version, stays within
    /// <see cref="MaximumLength"/> and reads as base64url JSON. Text fields that are not strings are
    /// left out, loaded names that are not strings or are refused are skipped, and a flag is set only
    /// by a literal <c>true</c>.
    /// </summary>
    public static HookState Parse(string? text)
    {
        // The length limit covers the whole text, prefix included, and is checked before any
        // decoding work is done.
        if (text is null || text.Length > MaximumLength || !text.StartsWith(_version, StringComparison.Ordinal))
        {
            return Empty;
        }

        var payload = text[_version.Length..].Replace('-', '+').Replace('_', '/');
        // Restores the padding that Encode trimmed. A 6-character payload gets (4 − 2) % 4 = 2
        // marks, and an 8-character one gets none. A length leaving remainder 1 gets 3 marks,
        // which is not valid base64, so decoding throws FormatException and the text parses to
        // Empty.
        payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
        try
        {
            // The root may be any JSON value. If it is not an object, the TryGetProperty calls for
            // the list and flags throw InvalidOperationException, which is caught below.
            using var document = JsonDocument.Parse(Convert.FromBase64String(payload));
            var root = document.RootElement;
            return new HookState
            {
                Folder = Read(root, "folder"),
                Vault = Read(root, "vault"),
                Project = Read(root, "project"),
                Stage = Read(root, "stage"),
                Chosen = Read(root, "chosen"),
                Loaded = root.TryGetProperty("loaded", out var loaded) && loaded.ValueKind == JsonValueKind.Array
                    ? [.. loaded.EnumerateArray().Where(name => name.ValueKind == JsonValueKind.String).Select(name => name.GetString()!).Where(name => !ShellExport.IsRefused(name, out _))]
                    : [],
                Declined = root.TryGetProperty("declined", out var declined) && declined.ValueKind == JsonValueKind.True,
                Noted = root.TryGetProperty("noted", out var noted) && noted.ValueKind == JsonValueKind.True
            };
        }
        catch (Exception exception) when (exception is FormatException or JsonException or InvalidOperationException)
        {
            return Empty;
        }
    }

    /// <summary> <paramref name="value"/> as a named <paramref name="writer"/> member, or nothing when it is absent. </summary>
    static void Write(Utf8JsonWriter writer, string name, string? value)
    {
        // Leaving a member out, rather than writing null, is what makes Read return null for it
        // again when the text is parsed.
        if (value is not null)
        {
            writer.WriteString(name, value);
        }
    }

    /// <summary> The named <paramref name="root"/> member as text, or nothing when it is absent or not text. </summary>
    static string? Read(JsonElement root, string name) =>
        root.ValueKind == JsonValueKind.Object
        && root.TryGetProperty(name, out var value)
        && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
}
