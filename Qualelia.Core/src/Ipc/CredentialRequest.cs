/*
 * The credential exchange: an agent names one entry and one field (or attachment) with a reason,
 * and the session answers with the decision, the method that decided it and, when granted, the
 * value. ToString leaves the value out.
 */
using Qualelia.Core.Audit;

namespace Qualelia.Core.Ipc;

/// <summary>An agent's ask for one field or attachment of one entry.</summary>
public sealed record CredentialRequest(string Entry, string Field, string Reason)
{
    public string Vault { get; init; } = string.Empty;
    public string Session { get; init; } = string.Empty;

    /// <summary>The attachment asked for instead of a field; null for a field.</summary>
    public string? Attachment { get; init; }

    public IReadOnlyList<string> Exposure { get; init; } = [];
    public string? ClientName { get; init; }
    public string? ClientVersion { get; init; }
    public string? ClientLabel { get; init; }
}

/// <summary>The answer to a <see cref="CredentialRequest"/>; <see cref="Value"/> is set only when granted.</summary>
public sealed record CredentialReply(AuditDecision Decision, AuditMethod Method, string? Reason)
{
    /// <summary>Seconds the one-time code in <see cref="Value"/> stays current; zero for other fields.</summary>
    public int CodeSeconds { get; init; }
    public string Entry { get; init; } = string.Empty;
    public string? Session { get; init; }
    public bool Recorded { get; init; }
    public string? Value { get; init; }

    public override string ToString() => $"CredentialReply {{ Decision = {Decision}, Method = {Method}, Entry = {Entry} }}";
}
