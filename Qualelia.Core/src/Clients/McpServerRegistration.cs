/*
 * What a client is to start as qualelia's MCP server: the program and its arguments, as one
 * command line for a client's CLI, or as the entry a client's configuration file holds.
 */
using System.Text.Json.Nodes;

namespace Qualelia.Core.Clients;

/// <summary>qualelia's MCP server as a client starts it.</summary>
public sealed record McpServerRegistration(string Program, IReadOnlyList<string> Arguments)
{
    /// <summary>The program first, then its arguments.</summary>
    public IReadOnlyList<string> CommandLine() => [Program, .. Arguments];

    /// <summary>The server's entry in a client's configuration file; <paramref name="typed"/> adds <c>"type": "stdio"</c>.</summary>
    public JsonObject? FileEntry(bool typed)
    {
        var entry = new JsonObject();
        if (typed)
        {
            entry["type"] = "stdio";
        }

        entry["command"] = Program;
        entry["args"] = new JsonArray([.. Arguments.Select(static argument => (JsonNode?)JsonValue.Create(argument))]);
        return entry;
    }
}
