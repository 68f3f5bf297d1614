/*
 * Holds a configuration edit's outcome kind, backup path and refusal reason.
 */
namespace Qualelia.Core.Clients;

using System.Text.Json;
using System.Text.Json.Nodes;

public sealed record McpConfigOutcome(McpConfigOutcomeKind Kind, string? Backup, string? Problem);
