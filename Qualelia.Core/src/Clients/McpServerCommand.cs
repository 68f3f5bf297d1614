namespace Qualelia.Core.Clients;

/// <summary>
/// The local command a client runs to start <c>qualelia mcp</c>.
/// </summary>
/// <param name="Path">
/// The tool. Absolute when resolution found it, otherwise the bare name to resolve
/// on <c>PATH</c>.
/// </param>
/// <param name="Arguments">The tool's own arguments, each one verbatim.</param>
public sealed record McpServerCommand(string Path, IReadOnlyList<string> Arguments);
