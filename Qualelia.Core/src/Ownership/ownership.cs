/*
 * Covers who owns a session and how a vault view follows its vault: IWatchedVault exposes the one
 * open vault, a shared clock, the conflicted copies beside the file, and events for opening and
 * locking.
 */
using Qualelia.Core.Ipc;
using Qualelia.Core.Processes;
using Qualelia.Core.Settings;

namespace Qualelia.Core.Ownership;

/// <summary>What a link hands to the vault once it is settled.</summary>
public enum HandedLinkKind { SignIn, Share }

/// <summary>The one vault a vault view holds, and how the view learns it moved.</summary>
public interface IWatchedVault
{
    Vault Open { get; }

    /// <summary>The same clock the layer's own timings use.</summary>
    TimeProvider Clock { get; }

    /// <summary>The conflicted copies beside this vault's file.</summary>
    ConflictedCopies ConflictedCopies { get; }

    /// <summary>Whether MergeAnotherSave has work to do.</summary>
    bool MergesAnotherSave { get; }

    void MergeAnotherSave();

    event EventHandler Opened;

    event EventHandler Locked;
}

/// <summary>What kind of program owns the session.</summary>
public enum OwnerKind
{
    DesktopApp,
    TerminalAgent,
    CommandLine,
}

/// <summary>
/// Reload is zero, the default withdrawal.
/// </summary>
public enum SessionWithdrawal { Reload, Merge }
