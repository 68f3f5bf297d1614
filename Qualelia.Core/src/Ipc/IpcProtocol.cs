/*
 * Defines the request and reply records that cross between client and helper for environment
 * resolution, vault locking, rule changes and terminal edits. Requests carry optional vault and
 * session strings set through init, and replies pair a result with a prose reason plus optional
 * audit and refusal details. Two ToString overrides limit what logging prints.
 */
using Qualelia.Core.Audit;
using Qualelia.Core.Editing;

namespace Qualelia.Core.Ipc;

/// <summary>
/// The <c>env</c> reply: the resolved set plus a reason. The reason is
/// plain prose (vault name, denied names, outcome); any value crossing
/// this reply is the resolved secrets themselves, nothing else.
/// <see cref="Refusal"/> is the audit method where the request was
/// refused. <see cref="ToString"/> prints only the outcome and the
/// variable count, never the values.
/// </summary>
public sealed record EnvReply(EnvResolved Set, string Reason)
{
    public override string ToString()
    {
        // Replaces the default record printing, which would list every public property, so neither
        // Set nor Reason reaches logs.
        return $"EnvReply {{ Outcome = {Set.Outcome}, Variables = {Set.Variables.Count} }}";
    }

    /// <summary>
    /// Defaults to null when a reply is built without it.
    /// </summary>
    public AuditMethod? Refusal { get; init; }
}

/// <summary>
/// <c>vault lock</c> by proxy: the vault to lock and the caller's
/// session token. Both default to empty.
/// </summary>
public sealed record LockRequest
{
    /// <summary>
    /// Empty rather than null when unset, so readers need no null check here.
    /// </summary>
    public string Vault { get; init; } = string.Empty;

    public string Session { get; init; } = string.Empty;
}

/// <summary>
/// The <c>lock</c> reply: <see cref="Locked"/> is whether the hub
/// was idle and is now dropped; <see cref="Reason"/> is the prose
/// answer ("locked" / "V is in a request" / "no vault loaded" /
/// "V is not the loaded vault").
/// </summary>
public sealed record LockReply(bool Locked, string Reason);

/// <summary>
/// One <c>rules add|allow|revoke</c> crossing: the agent and the kind
/// of change, plus the target, vault, and session token, which default
/// to empty.
/// </summary>
public sealed record RulesChangeRequest(string Agent, RulesChangeKind Change)
{
    public string Target { get; init; } = string.Empty;

    /// <summary>
    /// Nullable yet defaulting to empty, so consumers must treat both null and empty as no vault.
    /// </summary>
    public string? Vault { get; init; } = string.Empty;

    /// <summary>
    /// Same as Vault: null and empty can both mean no session token.
    /// </summary>
    public string? Session { get; init; } = string.Empty;
}

/// <summary>
/// A <c>rules</c> manipulation outcome: <see cref="Changed"/> is
/// whether the document was (or, for a dry-run add, would be)
/// rewritten; <see cref="Reason"/> the prose answer;
/// <see cref="Recorded"/> whether the turn was committed to the
/// local record.
/// </summary>
public sealed record RulesChangeReply(bool Changed, string Reason)
{
    /// <summary>
    /// False unless set through init.
    /// </summary>
    public bool Recorded { get; init; }
}

/// <summary>
/// One <c>edit &lt;command&gt;</c> crossing: the terminal edit, the
/// caller's vault name, and the caller's session token. Vault and
/// session default to empty. <see cref="ToString"/> prints only the edit.
/// </summary>
public sealed record EditRequest(TerminalEdit Edit)
{
    /// <summary>
    /// Nullable yet defaulting to empty; handle both null and empty.
    /// </summary>
    public string? Vault { get; init; } = string.Empty;

    public string? Session { get; init; } = string.Empty;

    public override string ToString()
    {
        // Vault and Session are left out, so the session token is never printed; the text comes
        // from TerminalEdit's own ToString.
        return $"edit: {Edit}";
    }
}

/// <summary>
/// The <c>edit</c> outcome: the audit decision and method, the prose
/// reason, whether the turn was recorded, the structural refusal kind
/// (a closed enum), and the completed edit in <see cref="Done"/>.
/// </summary>
public sealed record EditReply(AuditDecision Decision, AuditMethod Method, string Reason)
{
    public bool Recorded { get; init; }

    /// <summary>
    /// Defaults to null, so a reply built without it carries no refusal kind.
    /// </summary>
    public EditRefusalKind? Refusal { get; init; }

    /// <summary>
    /// Defaults to null when no completed edit is attached.
    /// </summary>
    public EditDone? Done { get; init; }
}
