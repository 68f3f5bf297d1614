/*
 * The seam between quick unlock and the machine's own key store (Touch ID, Windows Hello): a key
 * made for a challenge, released again for the same challenge once the person confirms, and
 * forgotten on request. The outcomes say how each call ended.
 */
namespace Qualelia.App.Session;

/// <summary>A machine key store that releases a secret for a challenge once the person confirms it is them.</summary>
internal interface IQuickUnlockKeys
{
    /// <summary>What the person knows this as, e.g. "Touch ID".</summary>
    string Name { get; }

    /// <summary>Whether the machine can offer it now.</summary>
    bool IsAvailable();

    /// <summary>Makes a key for <paramref name="challenge"/> and releases its secret.</summary>
    KeyOutcome Make(byte[] challenge, out byte[]? key);

    /// <summary>Releases the secret made for <paramref name="challenge"/>.</summary>
    KeyOutcome Answer(byte[] challenge, out byte[]? key);

    /// <summary>Drops the key made for <paramref name="challenge"/>.</summary>
    void Forget(byte[] challenge);
}

/// <summary>How a call to the machine's key store ended.</summary>
internal enum KeyOutcome
{
    /// <summary>The secret was released.</summary>
    Released,
    Cancelled,
    Unavailable,

    /// <summary>The key is no longer there.</summary>
    Gone,
    Failed,
}

/// <summary>How keeping or opening a quick copy of a vault's key ended.</summary>
internal enum QuickUnlockOutcome
{
    Done,

    /// <summary>There is no copy, or it was not kept.</summary>
    None,
    Unavailable,
    Cancelled,

    /// <summary>The copy is there but cannot be opened, and was thrown away.</summary>
    Unreadable,
    Failed,
}
