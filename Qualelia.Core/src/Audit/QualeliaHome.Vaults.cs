/*
 * The per-vault paths under the data home, named by the vault's identity key.
 */
using Qualelia.Core.Ownership;

namespace Qualelia.Core.Audit;

public static partial class QualeliaHome
{
    /// <summary>The agent rules of one vault, in <see cref="AgentsDirectory"/>.</summary>
    public static string AgentsPath(string home, VaultIdentity vault) =>
        Path.Combine(AgentsDirectory(home), vault.Key + ".toml");

    /// <summary>The audit log of one vault's answers to agents.</summary>
    public static string AuditPath(string home, VaultIdentity vault) =>
        Path.Combine(VaultsDirectory(home), vault.Key + ".audit.jsonl");

    /// <summary>The last save count this computer saw of one vault.</summary>
    public static string SaveCountPath(string home, VaultIdentity vault) =>
        Path.Combine(VaultsDirectory(home), vault.Key + ".saves");
}
