/*
 * Gives the health check its words: the areas it inspects, the three states it reports, what
 * answered when asked about the open vault, where the vault path came from, and how the vault file
 * answered. Ok is zero in both HealthStatus and VaultState, so a value never assigned reads as
 * healthy; code that fills one must set the real state.
 */
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Health;

/// <summary>The parts of the installation the health check looks at.</summary>
public enum HealthArea
{
    Versions,
    Argon2,
    Vault,
    Tool,
    Owner,
    Settings,
    Account,
    /// <summary>Whether the command-line tool's directory is on this user's PATH.</summary>
    OnPath,
}

/// <summary>The health surface's states.</summary>
public enum HealthStatus
{
    /// <summary>Behaves as it should.</summary>
    Ok,
    /// <summary>Something to fix.</summary>
    Fix,
    /// <summary>Something to know, with nothing to fix.</summary>
    Note,
}

/// <summary>What answered a request about the vault that is currently open.</summary>
public enum OwnerAnswer
{
    /// <summary>No file is open.</summary>
    NoVault,

    InvalidPipe,

    /// <summary>Nothing answers on the pipe.</summary>
    NothingListening,

    Unlocked,
    Locked,

    /// <summary>Another vault's file is the one open.</summary>
    OtherVault,

    /// <summary>Connected, then nothing usable came back.</summary>
    NoAnswer,
}

/// <summary>Where the vault path came from.</summary>
public enum VaultSource { None, Flag, Variable, Choice }

/// <summary>How the configured vault file answered.</summary>
public enum VaultState
{
    /// <summary>A regular file with content.</summary>
    Ok,

    /// <summary>No setting.</summary>
    None,

    AppTomlUnreadable,

    /// <summary>
    /// Missing, NotKeePass and Unreadable stay apart, so the report can say whether the file is
    /// absent, of the wrong kind, or could not be read.
    /// </summary>
    Missing,
    NotKeePass,
    Unreadable,
}
