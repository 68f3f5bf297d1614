/*
 * Covers browser setup: whether the extension is present, how a request reaching beyond its pipe
 * is narrowed, and the native-messaging host registry. IHostRegistry reduces the registry to
 * reading, writing and deleting one key, and the host and pairing enums report what each browser's
 * area holds and what writing it did.
 */
namespace Qualelia.Core.Browser;

/// <summary>What is known about the browser extension.</summary>
public enum ExtensionState { BrowserNotFound, NotFound, Installed }

/// <summary>What to do with a request whose alias reaches outside the searched pipe.</summary>
[Flags]
internal enum BrowserNarrowing
{
    /// <summary>
    /// Bits combine: Hidden with RestrictedToKey is 5, and None, with no bit set, narrows nothing.
    /// </summary>
    None = 0,
    Hidden = 1,
    OnlyHttpAuthentication = 2,
    RestrictedToKey = 4,
}

/// <summary>
/// The port to the native-messaging host registry, so the registration logic can be
/// tested without the real one.
/// </summary>
public interface IHostRegistry
{
    string? Read(string key);

    /// <summary>False when the parent was missing and nothing was written.</summary>
    bool Write(string key, string value);

    bool Delete(string key);
}

/// <summary>The browsers native messaging supports.</summary>
public enum HostBrowser { Chrome, Chromium, Edge, Brave, Firefox, LibreWolf }

/// <summary>What is registered in one browser's area.</summary>
public enum HostState { NotSetUp, Qualelia, QualeliaMissing, Other }

/// <summary>What writing one browser's area came to.</summary>
public enum HostOutcome { On, Off, Unchanged, LeftOther, Failed }

/// <summary>Whether one browser's extension-pairing entry names the copy this user is running.</summary>
public enum PairingCheck { Valid, Unknown, Unreadable }
