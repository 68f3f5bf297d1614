namespace Qualelia.Core.Browser;

/// <summary>
/// An item that matched a lookup but that KeePassXC would keep from it,
/// with the reason why.
/// </summary>
internal sealed record RefusedMatch(BrowserItem Item, string Reason);
