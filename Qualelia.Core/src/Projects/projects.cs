/*
 * Supports adopting a folder's environment file: what the file holds, whether a git ignore rule
 * took, the warnings raised before writing, and the order writes are remembered in so undoing
 * reverses them. VaultWriter edits through the open vault and returns null when none stands open.
 */
using Qualelia.Core.Settings;
using Qualelia.Core.Recommendations;
using Qualelia.Core.Processes;
using Qualelia.Core.Health;

namespace Qualelia.Core.Projects;

/// <summary>
/// Writes through the vault holding the grant. Null means no such vault stands open.
/// </summary>
public delegate string? VaultWriter(Func<Vault, bool> edit);

/// <summary>What a folder's environment file holds.</summary>
public enum FolderEnvState { None, Plain, References, Unreadable }

/// <summary>What adding a git ignore rule came to.</summary>
public enum GitIgnoreOutcome { Added, AlreadyIgnored, NotInWorkTree, Failed }

/// <summary>
/// What the adoption reports before anything is written.
/// </summary>
[Flags]
public enum FolderAdoptionWarnings
{
    /// <summary>
    /// Warnings combine: DotEnvTracked with GitUnchecked is 5.
    /// </summary>
    None = 0,
    DotEnvTracked = 1,
    ReferenceFileIgnored = 2,
    GitUnchecked = 4,
}

/// <summary>
/// The order adoption's writes are remembered in, so undoing them reverses what happened.
/// </summary>
public enum FolderAdoptionStep { Vault, ReferenceFile, GitIgnore, DeleteDotEnv }
