using Qualelia.Core.Approval;

namespace Qualelia.Core.Ownership;

// The things every exchange of a qualelia session shares, gathered so the
// exchanges take one value: the gate that asks a person, the vault that
// answers for a session, the clock, and optionally narration and launch
// passes.
public sealed record SessionEnvironments(ApprovalGate Gate, Func<SessionLifetime, Vault?> VaultFor,
    TimeProvider Clock, Action<string>? Narrate = null, LaunchPasses? Launches = null);
