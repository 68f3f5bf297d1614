/*
 * Turns a server registration into a link a client can open to register the server itself. A
 * client whose format is None, or for which McpClientSetup.Rewritten returns a reason, gets no
 * link and that reason instead. Cursor links carry the entry as base64 JSON in a config parameter
 * beside a name. VS Code links carry the entry itself, with a name field added, as one escaped
 * JSON string.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Qualelia.Core.Clients;

/// <summary>Builds the link an AI tool accepts to register a server by itself.</summary>
/// <remarks>
/// <para>
/// A link carries the whole server definition and names the tool, and the editor
/// does the rest.
/// </para>
/// <para>
/// It does not work everywhere, which is why a tool states its <see cref="McpClient.InstallLink"/>.
/// Nothing is written; the payload is handed over and the tool decides, so nothing
/// here can be damaged by a link that fails.
/// </para>
/// </remarks>
public static class McpInstallLink
{
    /// <summary>Cursor's.</summary>
    public const string CursorPrefix = "cursor://anysphere.cursor-deeplink/mcp/install?";

    /// <summary>VS Code's — both editions.</summary>
    public const string VsCodePrefix = "vscode:mcp/install?";

    /// <summary>The link for <paramref name="client"/>, or the reason there is none.</summary>
    public static bool TryCreate(
        McpClient client, McpClientPlatform platform, McpServerRegistration registration,
        [NotNullWhen(true)] out string? link, out string? error)
    {
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(registration);

        // Cleared before any early return so every false result leaves link null, as
        // NotNullWhen(true) promises.
        link = null;
        if (client.InstallLink == McpInstallLinkFormat.None)
        {
            error = client.DisplayName + " takes no install link";
            return false;
        }

        // Any non-null string from Rewritten counts as a refusal and is passed back unchanged as
        // the error.
        if (McpClientSetup.Rewritten(client, platform, registration) is { } refused)
        {
            error = refused;
            return false;
        }

        var entry = registration.FileEntry(client.TypedEntry);
        // None was already rejected, so every format other than Cursor takes the VS Code shape.
        link = client.InstallLink == McpInstallLinkFormat.Cursor
            ? CursorPrefix + "name=" + Uri.EscapeDataString("qualelia")
                + "&config=" + Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(entry.ToJsonString())))
            : VsCodePrefix + Uri.EscapeDataString(Named(entry).ToJsonString());
        // Success reports an empty string, not null, so callers must not test error for null to
        // detect success.
        error = string.Empty;
        return true;
    }

    private static JsonObject Named(JsonObject entry)
    {
        // A JsonNode can belong to only one parent, so the entry's fields are deep-cloned before
        // being attached here. Name goes in first and so leads the JSON, but a name key inside the
        // entry overwrites "qualelia".
        var named = new JsonObject { ["name"] = "qualelia" };
        foreach (var (name, field) in entry)
            named[name] = field?.DeepClone();
        return named;
    }
}
