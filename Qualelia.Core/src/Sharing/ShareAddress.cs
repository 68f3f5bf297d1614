/*
 * Turns a pasted share link, or a handed link wrapping one, into the endpoint, identifier and key
 * that opening needs, and refuses anything else. The identifier and key come from ShareLink's
 * parse of the text. The endpoint comes from the same text's scheme, host and port, and is folded
 * onto the default endpoint when it names the default page over https. The key is kept out of the
 * printed form.
 */
using System.Diagnostics.CodeAnalysis;
using Qualelia.Core.Ownership;

namespace Qualelia.Core.Sharing;

/// <summary>
/// Where a share lives, on whichever server holds it and whichever key opens it:
/// the one thing the recipient's window is handed before it reads a byte.
/// </summary>
/// <param name="Endpoint">The server this link names: the default one, or the
/// server of whoever hosts their own.</param>
/// <param name="Id">The server's identifier for the envelope. Never a secret on
/// its own: knowing it isn't enough to open what it names.</param>
/// <param name="Key">The part after <c>#</c>, kept as text because that is how it was
/// handed over. Used on this machine only.</param>
public sealed record ShareAddress(Uri Endpoint, string Id, string Key) {
    /// <summary>
    /// True for a link on a server other than the default one: opening it never
    /// sends the account's sign-in.
    /// </summary>
    public bool IsElsewhere => !ShareEndpoint.IsDefault(Endpoint);

    /// <summary>
    /// Replaces the record's generated ToString, which would print every property, so the key never
    /// shows up in logs or debugger text.
    /// </summary>
    override public string ToString() {
        return $"ShareAddress {{ Endpoint = {Endpoint}, Id = {Id}, Key = (redacted) }}";
    }

    /// <summary>The rule a share link holds to, whoever built the window that reports it.</summary>
    public const string LinkRule = "that is not a qualelia share link; it looks like https://share.vaultlink.example/#… and holds its key after the #";

    /// <summary>
    /// Takes a share link, or a handed link to one, apart into what the library
    /// needs to reach it. Says <c>no</c> for anything that isn't a share link, or
    /// for a handed link to something else.
    /// </summary>
    public static bool TryRead(string link, [NotNullWhen(true)] out ShareAddress address) {
        ArgumentNullException.ThrowIfNull(link);

        // Set first so that every false return leaves the out value null, as NotNullWhen(true)
        // promises.
        address = null;
        string text = link.Trim();

        if (HandedLink.TryParse(text, out HandedLink handed)) {
            // A handed link of any other kind is refused outright; only a share kind is unwrapped
            // to the link it carries.
            if (handed.Kind != HandedLinkKind.Share) {
                return false;
            }

            text = handed.Secret;
        }

        if (!ShareLink.TryParse(text, out string id, out string key)) {
            return false;
        }

        // A link that names user information before the host is refused, so the authority passed
        // on holds only scheme, host and port.
        if (!Uri.TryCreate(text, UriKind.Absolute, out Uri uri) || uri.UserInfo.Length > 0) {
            return false;
        }

        if (!ShareEndpoint.TryParseRecorded(uri.GetLeftPart(UriPartial.Authority), out Uri endpoint)) {
            return false;
        }

        // The default server's page over https is named by the default endpoint,
        // so such a link counts as one on the default server. Any other server
        // keeps the address it was named with.
        Uri named = string.Equals(endpoint.Host, ShareEndpoint.DefaultPage.Host, StringComparison.OrdinalIgnoreCase)
            && endpoint.Scheme == Uri.UriSchemeHttps
            ? ShareEndpoint.Default
            : endpoint;

        address = new ShareAddress(named, id, key);
        return true;
    }
}
