/*
 * Builds and recognises the JSON registration a browser reads to launch the host over stdio.
 * Document assembles the host name, description, program path and the callers allowed to connect,
 * then serialises the object indented with a trailing LF. Read parses the bytes only to pull out
 * the path. It then regenerates the document for that path and compares byte for byte, so any
 * edit, reordering or reformatting makes IsQualelia false while Program is still reported.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Qualelia.Core.Browser;

/// <summary>
/// What a browser's <see cref="ReadManifest" /> answers about the document it holds.
/// </summary>
/// <param name="IsQualelia">Whether the document is exactly the one this writer emits.</param>
/// <param name="Program">Where it aims, already unescaped; <c>null</c> when it names no program.</param>
public sealed record ReadManifest(bool IsQualelia, string? Program);

/// <summary>
/// The documents a browser's host registration holds, minus the path they are written for.
/// </summary>
/// <remarks>
/// The path is the only argument, and <see cref="Read" /> hands it back so the caller can
/// check the executable still holds it.
/// </remarks>
public static class HostManifest {
    /// <summary>
    /// Read rejects input longer than this many bytes before parsing it.
    /// </summary>
    internal const int MaximumLength = 65_536;

    private const string _description = "qualelia's browser fill";
    private static readonly JsonSerializerOptions _indented = new() { WriteIndented = true };

    /// <summary>The bytes written for <paramref name="browser" />.</summary>
    /// <remarks>
    /// Firefox's carries <c>allowed_extensions</c>, and every document ends in LF. Chrome's
    /// carries both ids so one file serves Chrome and Edge.
    /// </remarks>
    public static byte[] Document(HostBrowser browser, string program) {
        ArgumentException.ThrowIfNullOrEmpty(program);
        var manifest = new JsonObject {
            ["name"] = HostPlaces.HostName,
            ["description"] = _description,
            ["path"] = program,
            ["type"] = "stdio",
        };
        // The two branches use different keys, so a document written for one branch never matches
        // Read called with a browser from the other.
        if (browser == HostBrowser.Firefox)
            manifest["allowed_extensions"] = new JsonArray(BrowserIdentity.FirefoxAddOns.Caller);
        else
            manifest["allowed_origins"] = new JsonArray(
                BrowserIdentity.ChromeWebStore.Caller,
                BrowserIdentity.EdgeAddOns.Caller);
        return Encoding.UTF8.GetBytes(manifest.ToJsonString(_indented) + "\n");
    }

    /// <summary>
    /// Reads <paramref name="bytes" /> back as a host manifest.
    /// </summary>
    /// <param name="browser">Which shape it was written to be.</param>
    /// <param name="bytes">
    /// What the manifest's path opened, capped before it is compared or parsed.
    /// </param>
    /// <remarks>
    /// <see cref="ReadManifest.IsQualelia" /> holds only when <paramref name="bytes" />
    /// <i>is</i> the document <see cref="Document" /> writes: the same path, the same names,
    /// the same line ending.
    /// </remarks>
    public static ReadManifest Read(HostBrowser browser, ReadOnlySpan<byte> bytes) {
        if (bytes.Length > MaximumLength) return new ReadManifest(false, null);
        string? program;
        try {
            // A result that is not a JSON object, or whose path is missing or not a string, leaves
            // program null. Malformed JSON returns early through the catch.
            program = JsonNode.Parse(bytes) is JsonObject manifest
                && manifest["path"] is JsonValue value
                && value.TryGetValue<string>(out var text)
                    ? text
                    : null;
        }
        catch (JsonException) { return new ReadManifest(false, null); }
        // The length test runs first, so Document, which rejects an empty path, is never reached
        // with one. An empty path is still handed back in Program.
        return new ReadManifest(
            program is { Length: > 0 } && bytes.SequenceEqual(Document(browser, program)), program);
    }
}
