/*
 * Holds a vault, a snapshot taken of it, whether changes were pending and an optional save time.
 * All of these are internal, so only this library can create or read a checkpoint.
 */
using System;
using Qualelia.Core.Internal;

namespace Qualelia.Core;

/// <summary>
///     A snapshot of a vault's state that can be returned to.
/// </summary>
public sealed class VaultCheckpoint
{
    internal VaultCheckpoint(Vault vault, KeePassInterop.VaultSnapshot taken, bool wasPending, DateTimeOffset? savedAt)
    {
        Vault = vault;
        Taken = taken;
        WasPending = wasPending;
        SavedAt = savedAt;
    }

    internal Vault Vault { get; }

    internal KeePassInterop.VaultSnapshot Taken { get; }

    internal bool WasPending { get; }

    internal DateTimeOffset? SavedAt { get; }
}
