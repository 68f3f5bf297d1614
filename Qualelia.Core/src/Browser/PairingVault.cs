using Qualelia.Core.Agents;

namespace Qualelia.Core.Browser;

/// <summary>
/// The vault that pairing state lives in, and the save under the lock that protects it. The save is handed in rather
/// than reached for, because which lock is right is the caller's claim and not this type's to assert.
/// </summary>
public sealed record PairingVault(Vault Vault, Func<Func<Vault, bool>, AgentSave> Save);
