/*
 * Holds the agent's reply to a save request: audit decision, method, reason, and optional record
 * location and session.
 */
using Qualelia.Core.Audit;

namespace Qualelia.Core.Ipc;

/// <summary>The agent's answer to a SAVE request. Decision names an outcome.</summary>
public sealed record SaveReply(AuditDecision Decision, AuditMethod Method, string Reason)
{
    public bool Recorded { get; init; }
    public string? Where { get; init; }
    public string? Session { get; init; }
}
