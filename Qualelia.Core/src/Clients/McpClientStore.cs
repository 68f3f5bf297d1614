namespace Qualelia.Core.Clients;

/// <summary>
/// One MCP client's row as the menu draws it: the client's identity, what
/// its configuration holds right now, and the folder sessions it has had
/// open.
/// </summary>
public sealed record McpClientCard(
    string Key,
    string Name,
    string Label,
    string Kind,
    ClientStatus Status,
    int Connections,
    DateTimeOffset? LastSeen,
    bool Run) {
    /// <summary>The client's own tool for the settings.</summary>
    public McpClient? Tool { get; init; }

    /// <summary>Whether Qualelia's entry is registered, or why it is not usable.</summary>
    public McpToolPresence Presence { get; init; }

    /// <summary>The inspected entry.</summary>
    public McpEntryLaunch Launch { get; init; }

    /// <summary>Folder sessions that reached the endpoint.</summary>
    public IReadOnlyList<McpClientSession> Sessions { get; init; } = [];
}

/// <summary>
/// One folder session a client has had open: the folder its requests declare,
/// and when its newest request was handled.
/// </summary>
public sealed record McpClientSession(string Folder, System.DateTimeOffset LastRequestAt);
