/*
 * Names the three extensions qualelia answers as shared static instances, and Of finds one by an
 * exact, case-sensitive match of the caller's origin or add-on id. Because Of hands back those
 * same instances, Browser can tell them apart by reference, while Id and Described turn the caller
 * string into display text.
 */
namespace Qualelia.Core.Browser;

/// <summary>One browser extension qualelia has chosen to trust, and the store it was installed from.</summary>
public sealed record BrowserIdentity(string Caller, string Store)
{
    /// <summary>Chrome: the origin of qualelia's extension installed from the Chrome Web Store.</summary>
    public static BrowserIdentity ChromeWebStore { get; } = new(
        "chrome-extension://kabnajpeogcbndlfgibmhiichfkgpdla/",
        "the Chrome Web Store");

    /// <summary>Microsoft Edge: the origin of qualelia's extension installed from Microsoft Edge Add-ons.</summary>
    public static BrowserIdentity EdgeAddOns { get; } = new(
        "chrome-extension://fnecgepocmpbfaplbgmoolfkaphlbfpc/",
        "Microsoft Edge Add-ons");

    /// <summary>Firefox: the add-on id its manifest gives itself.</summary>
    public static BrowserIdentity FirefoxAddOns { get; } = new(
        "browser@qualelia.com",
        "Firefox Add-ons");

    /// <summary>Every browser extension qualelia will talk to.</summary>
    public static IReadOnlyList<BrowserIdentity> All { get; } = [ChromeWebStore, EdgeAddOns, FirefoxAddOns];

    /// <summary>
    /// The extension that speaks from <paramref name="caller"/>, or null when none of ours does.
    /// </summary>
    public static BrowserIdentity? Of(string caller) => All.FirstOrDefault(identity => string.Equals(identity.Caller, caller, StringComparison.Ordinal));

    private const string _chromeOrigin = "chrome-extension://";

    /// <summary>
    /// The one place this build states which extensions it answers.
    /// </summary>
    public const string Only = "qualelia answers its own extension from the Chrome Web Store, Microsoft Edge Add-ons and Firefox Add-ons only";

    /// <summary>The id, with the chrome-extension:// scheme Chrome writes it under and its trailing / removed.</summary>
    public string Id => Caller.StartsWith(_chromeOrigin, StringComparison.Ordinal)
        ? Caller[_chromeOrigin.Length..].TrimEnd('/')
        : Caller;

    public string Described => $"qualelia's extension from {Store} ({Id})";

    /// <summary>
    /// Compared by reference, not by record equality, so only the shared EdgeAddOns and
    /// FirefoxAddOns instances get those names. Every other instance, ChromeWebStore included,
    /// reads as Chrome.
    /// </summary>
    public string Browser => ReferenceEquals(this, EdgeAddOns)
        ? "Edge"
        : ReferenceEquals(this, FirefoxAddOns)
            ? "Firefox"
            : "Chrome";
}
