/*
 * Chooses the page where a replacement credential can be created, from an entry's URL and kind;
 * the reminder scan calls it for each reminder. The URL must first be openable and then its origin
 * readable. Logins go to the change-password path on their own origin. Other kinds are matched
 * against the provider table in its order, where the first matching row wins, and anything
 * unmatched falls back to the entry's own address.
 */
using Qualelia.Core.Browser;

namespace Qualelia.Core.Recommendations;

/// <summary>A page where a replacement credential can be created, and how it was found.</summary>
/// <param name="Address">The page to open.</param>
/// <param name="Kind">Where the address came from.</param>
public sealed record NewCredentialPage(Uri Address, NewCredentialPageKind Kind);

/// <summary>Qualelia's curated map of provider key-management pages, so an entry can offer the
/// page where its replacement is created.</summary>
public static class NewCredentialPages
{
    /// <summary>The page to open for an entry: a login's <c>/.well-known/change-password</c> on
    /// its own origin; for other kinds the known provider's key page when the address belongs to
    /// one the map knows, else the entry's own address; null when it has no openable address.</summary>
    public static NewCredentialPage? For(string url, ItemKind kind)
    {
        // No openable address means no page at all, so the reminder carries a null Page.
        if (!WebAddress.TryOpenable(url, out var page))
            return null;
        // An openable address whose origin cannot be read still gets a page, the address itself,
        // even for a login.
        if (!WebOrigin.TryReadItem(page.OriginalString, out var origin))
            return new NewCredentialPage(page, NewCredentialPageKind.ItemUrl);
        // The well-known path (RFC 8615) lives on the item's own origin; the brackets of an IPv6
        // host are stripped because UriBuilder adds them again.
        if (kind == ItemKind.Login)
            return new NewCredentialPage(
                new UriBuilder(origin.Scheme, origin.Host.Trim('[', ']'), origin.Port, "/.well-known/change-password").Uri,
                NewCredentialPageKind.ChangePassword);
        // Other kinds open the known provider's key page, or the item's own address.
        foreach (var (host, provider) in _providers)
        {
            // The item's exact host or any subdomain of it, when the item's site is the
            // provider's registrable domain.
            if (origin.Host == host || origin.Host.EndsWith("." + host, StringComparison.Ordinal))
                if (origin.Site is { } site && site == PublicSuffixList.RegistrableDomain(host))
                    return new NewCredentialPage(provider, NewCredentialPageKind.Provider);
        }
        // Reached when no row matches. A host such as notgithub.com fails both the exact test and
        // the dot-prefixed suffix test for github.com, so the entry's own address is opened
        // instead of a provider's page.
        return new NewCredentialPage(page, NewCredentialPageKind.ItemUrl);
    }

    /// <summary>The curated map, ordered so the first hit is the one to open: provider host →
    /// its key-management page.</summary>
    private static readonly (string Host, Uri Page)[] _providers =
    [
        ("github.com", new Uri("https://github.com/settings/tokens")),
        ("gitlab.com", new Uri("https://gitlab.com/-/user_settings/personal_access_tokens")),
        ("aws.amazon.com", new Uri("https://console.aws.amazon.com/iam/home#/security_credentials")),
        ("platform.openai.com", new Uri("https://platform.openai.com/api-keys")),
        ("api.openai.com", new Uri("https://platform.openai.com/api-keys")),
        ("console.anthropic.com", new Uri("https://console.anthropic.com/settings/keys")),
        ("api.anthropic.com", new Uri("https://console.anthropic.com/settings/keys")),
        ("stripe.com", new Uri("https://dashboard.stripe.com/apikeys")),
        ("cloudflare.com", new Uri("https://dash.cloudflare.com/profile/api-tokens")),
    ];
}
