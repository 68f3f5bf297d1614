/*
 * What a change of the vault's access came to, as the settings screen tells it.
 */
namespace Qualelia.App.Session;

/// <summary>What changing the vault's password, key file or hardware key came to.</summary>
internal enum AccessChangeOutcome
{
    /// <summary>Changed, saved and read back; the result says where the old file is kept.</summary>
    Changed,

    /// <summary>The change was refused before anything was written; the result says why.</summary>
    Refused,

    /// <summary>The current password given is not the vault's.</summary>
    WrongPassword,

    /// <summary>The vault locked, so nothing was changed.</summary>
    Locked,

    /// <summary>Another program changed the file since it was read; nothing was written.</summary>
    ChangedOnDisk,

    /// <summary>Saved, but the vault did not open again with the new key: the kept copy opens with the old one.</summary>
    Unconfirmed,

    Failed,
}
