/*
 * Request and reply records for changing one stored item. The request names the entry, the change,
 * a reason and which clients it is exposed to.
 */
namespace Qualelia.Core.Ipc;

using Qualelia.Core.Audit;

// The expiry, vault and session default to empty, so leaving them out keeps the change as it was.
public sealed record ItemChangeRequest
{
    public required string Entry { get; init; }

    public required string Change { get; init; }

    public string Expires { get; init; } = string.Empty;

    public required string Reason { get; init; }

    public required IReadOnlyList<string> Exposure { get; init; }

    public string? ClientName { get; init; }

    public string? ClientVersion { get; init; }

    public string? ClientLabel { get; init; }

    public string Vault { get; init; } = string.Empty;

    public string Session { get; init; } = string.Empty;
}

/// <summary>
/// Recorded defaults to false and Item and Session to null, so the refusal returned by the default
/// ChangeItemAsync reports that nothing was recorded.
/// </summary>
public sealed record ItemChangeReply(AuditDecision Decision, AuditMethod Method, string Reason)
{
    public bool Recorded { get; init; }

    public string? Item { get; init; }

    public string? Session { get; init; }
}
