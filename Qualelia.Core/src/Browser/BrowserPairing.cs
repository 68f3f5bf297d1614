namespace Qualelia.Core.Browser;

/// <summary>
/// One pairing between the desktop and a browser extension: its id, the identity the extension introduces itself as,
/// and when it was made.
/// </summary>
public sealed record BrowserPairing(string Id, BrowserIdentity Identity, DateTimeOffset Created);
