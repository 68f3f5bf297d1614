/*
 * Describes one configuration-file step: a null Entry removes the qualelia entry under ServersKey,
 * any other Entry sets it, and Backup may name where the original is kept.
 */
namespace Qualelia.Core.Clients;

using System.Text.Json.Nodes;

/// <summary>Sets or removes the qualelia entry in a client's own configuration file.</summary>
public sealed record McpConfigEdit(string Path, string ServersKey, JsonObject? Entry) : McpSetupStep
{
    public string? Backup { get; init; }

    public override string Display => $"edit {Path}: {(Entry is null ? "remove" : "set")} {ServersKey}.qualelia"
        + (Entry is null ? string.Empty : $" {McpConfigFile.OneLine(Entry)}")
        + (Backup is null ? string.Empty : $"; keeps the original as {Backup}");
}
