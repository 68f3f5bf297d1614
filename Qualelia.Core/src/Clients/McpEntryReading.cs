namespace Qualelia.Core.Clients;

/// <summary>
/// An entry as found in a client's configuration, carrying what to show and what to
/// offer.
/// </summary>
/// <param name="Presence">Whether the entry is there, absent, or there and damaged.</param>
/// <param name="Path">The configuration that was read, relative to the user's folder.</param>
/// <param name="Reason">What was wrong.</param>
public sealed record McpEntryReading(
    McpEntryPresence Presence, string? Path, string? Reason)
{
    /// <summary>The command a repair takes the place of, and the name it keeps.</summary>
    public McpEntryLaunch? Launch { get; init; }
}
