namespace Qualelia.App.Session;

/// <summary>Why a vault was locked.</summary>
internal enum VaultLockReason
{
    /// <summary>The idle timer ran out.</summary>
    Idle,

    /// <summary>Locked by request.</summary>
    Manual,

    /// <summary>The app was shutting down.</summary>
    Shutdown,

    /// <summary>Replaced by another unlock.</summary>
    Replaced,

    /// <summary>The hosting window was minimized.</summary>
    Minimized,

    /// <summary>Access to the vault changed.</summary>
    AccessChanged,

    /// <summary>A lock was requested.</summary>
    Requested,

    /// <summary>The database was closed.</summary>
    Closed,

    /// <summary>The database changed on disk, but reloading it was refused.</summary>
    ReloadRefused,
}
