/*
 * Collects, in one immutable record, everything SessionServer.Build needs to assemble a vault's
 * session server. Required members must be set by the front end. Optional ones fall back to the
 * defaults in their initializers: the system clock, ApprovalLimits.Default, no other checkpoint
 * keys and 365 days. Several members are delegates rather than values, so the server reads the
 * current lifetime, vault, audit log and retention each time it acts instead of once at build.
 * Whether WriteEdit and BrowserPairings are set decides which edit, save, change and browser
 * services Build constructs.
 */
using Qualelia.Core.Agents;
using Qualelia.Core.Approval;
using Qualelia.Core.Audit;
using Qualelia.Core.Editing;

namespace Qualelia.Core.Ownership;

/// <summary>The parts the front end chooses and keeps: the vault the session serves, how long its keys stand, the
/// approval channel, the rules that grant access to what, and the audit log the activity earns.</summary>
public sealed record SessionServerOptions
{
    /// <summary>
    /// Passed to the authority, checkpoints, compactions and browsers. Its Key also tags the audit
    /// record written when retired fills are dropped.
    /// </summary>
    public required VaultIdentity Vault { get; init; }

    /// <summary>The lifetime of the session this server stands behind. It owns everything the server builds that can be
    /// disposed — the approval gate, the request gate, the launch credentials — and ends when the server disposes.</summary>
    public required SessionLifetime Lifetime { get; init; }

    /// <summary>The lifetime the open vault is unlocked under now; what the vault-backed parts read each turn, not what
    /// owns them. Changing the vault swaps this and not the lifetime, so the server survives keeping agent requests
    /// refused while the vault is locked.</summary>
    /// <remarks>Null when the holder is not on the unlock path — filtering the inherited handle before the pipe serves — and
    /// every read of it refuses because there is no vault to read.</remarks>
    public required System.Func<SessionLifetime?> CurrentLifetime { get; init; }

    /// <summary>The vault unlocked under a lifetime, or null when nothing that lifetime unlocked is open. The server keeps
    /// the result only until it answers.</summary>
    public required System.Func<SessionLifetime?, Vault?> UnlockedFor { get; init; }
    /// <summary>
    /// Handed to the single approval gate that every credential, edit, save, item-change and
    /// environment request passes through.
    /// </summary>
    public required IApprovalChannel Channel { get; init; }
    /// <summary>
    /// Passed unchanged to the approval gate.
    /// </summary>
    public ApprovalLimits Limits { get; init; } = ApprovalLimits.Default;
    /// <summary>
    /// Passed as-is to the approval gate, which receives null when this is unset.
    /// </summary>
    public PromptTurns? Turns { get; init; }

    /// <summary>Every checkpoint recorded anywhere for this vault, across qualelia's own machines different hostnames
    /// create. Null resolves to none.</summary>
    public System.Func<IReadOnlyList<AuditCheckpointKey>>? OtherCheckpointKeys { get; init; } =
        () => System.Array.Empty<AuditCheckpointKey>();
    /// <summary>
    /// Consulted by the credential handler. At build it is also asked to drop retired fill names.
    /// </summary>
    public required IAgentRules Rules { get; init; }
    /// <summary>
    /// A factory, so each caller obtains the log afresh. Both the audit checkpoints and the
    /// dropped-fills recorder read through it.
    /// </summary>
    public required System.Func<AuditLog> Audit { get; init; }
    /// <summary>
    /// The file the background compactions work on.
    /// </summary>
    public string AuditPath { get; init; }

    /// <summary>The log days to keep, asked anew for each compaction; null resolves to the product's yearlong default.</summary>
    public System.Func<int>? KeepLogDays { get; init; } = () => AuditRetention.DefaultDays;
    /// <summary>
    /// Passed to the authority as its way to lock the vault.
    /// </summary>
    public System.Action LockNow { get; init; }

    /// <summary>Consumes its argument: both front ends forward it to the activity log's <c>Append</c>, which retains the
    /// line, and the server runs its hooks in this order so access lines enter the log before any edit commits.</summary>
    public System.Action<string>? Narrate { get; init; }
    /// <summary>
    /// One clock shared by every part Build creates, so approvals, launch passes and compactions
    /// agree on time. A test can substitute its own provider.
    /// </summary>
    public System.TimeProvider Clock { get; init; } = TimeProvider.System;

    /// <summary>Commits an agent's edit under a confirmation the front end phrased; null builds the server with no edit
    /// service behind the endpoint, which then refuses edits as unavailable.</summary>
    public System.Func<SessionLifetime, System.Func<Vault, bool>, AgentSave>? WriteEdit { get; init; }

    /// <summary>The browsers whose pairing keys persist on disk beside the config, already authenticated under the
    /// vault's key; null in tests without browser pairing. The server detaches a browser's session the moment its pairing
    /// is removed, so the removal takes effect while the extension still holds the channel.</summary>
    public OwnerPairings? BrowserPairings { get; init; }

    /// <summary>Whether the externally observable state just changed — what the edit and save flows file their events
    /// under; accesses are filed by the grant gate from its own receipt.</summary>
    public System.Action<EditDone>? Edited { get; init; }

    /// <summary>The server's fatal faults, told once to whoever the daemon holds answerable. Null when nothing holds the
    /// server for the fault to reach.</summary>
    public System.Action<System.Exception>? Unexpected { get; init; }
}
