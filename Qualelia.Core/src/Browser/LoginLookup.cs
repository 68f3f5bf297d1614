/*
 * Turns a request's page and submit addresses into a lookup, then tests saved addresses against
 * it. TryRead refuses HTTP authentication requests, unreadable addresses and pages with no
 * registrable domain, and keeps the form origin only when it lies on another site. The raw URL is
 * kept for quoted-address matching. MatchesItem runs Matches on an item's URL and then on every
 * field whose key starts with the extra-address prefix. Matches compares scheme, port and host,
 * and allows a parent host on the same site when neither side is exact.
 */
using System.Diagnostics.CodeAnalysis;

namespace Qualelia.Core.Browser;

/// <summary>
/// One login request as the KeePassXC browser protocol reads it: the
/// address it was made at, and the page and form origins read from it.
/// </summary>
public sealed class LoginLookup
{
    /// <summary>
    /// The prefix of the custom fields that hold an item's further
    /// addresses.
    /// </summary>
    private const string _moreAddresses = "KP2A_URL";

    private readonly string _url;

    private LoginLookup(string url, WebOrigin page, WebOrigin? otherSiteForm)
    {
        _url = url;
        Page = page;
        OtherSiteForm = otherSiteForm;
    }

    /// <summary>
    /// The page the request was made at.
    /// </summary>
    public WebOrigin Page { get; }

    /// <summary>
    /// Where the form submits to, when that is another site; otherwise
    /// <see langword="null"/>.
    /// </summary>
    public WebOrigin? OtherSiteForm { get; }

    /// <summary>
    /// Reads the request, or says why it cannot be answered.
    /// </summary>
    public static bool TryRead(
        string url,
        string submitUrl,
        bool httpAuthentication,
        [NotNullWhen(true)] out LoginLookup? lookup,
        out LookupRefusal refusal)
    {
        lookup = null;

        if (httpAuthentication)
        {
            refusal = LookupRefusal.HttpAuthentication;
            return false;
        }
        // When reading fails, WebOrigin.TryRead has already set refusal, and that value is passed
        // back unchanged.
        if (!WebOrigin.TryRead(url, out var page, out refusal))
        {
            return false;
        }
        // A page with no registrable domain is not looked up.
        if (page.Site is null)
        {
            refusal = LookupRefusal.PublicSuffix;
            return false;
        }
        // A form address that cannot be read refuses the request as the
        // page's own would.
        WebOrigin? otherSiteForm = null;
        if (!string.IsNullOrEmpty(submitUrl) && !WebOrigin.TryRead(submitUrl, out otherSiteForm, out refusal))
        {
            return false;
        }

        // A form on the same site as the page is dropped, so a non-null OtherSiteForm always means
        // a different site. For example, a page on a.example.com with a form on b.example.com gets
        // null when both have the site example.com.
        lookup = new LoginLookup(url, page, otherSiteForm is null || otherSiteForm.Site == page.Site ? null : otherSiteForm);
        refusal = LookupRefusal.None;
        return true;
    }

    /// <summary>
    /// Whether an address names the page: the same scheme, port and host,
    /// or, where neither host is exact, a parent name of the page's host
    /// on the same site. A quoted address must equal the request's address
    /// exactly; an address with a wildcard never matches.
    /// </summary>
    public bool Matches(string? address)
    {
        var trimmed = address?.Trim() ?? string.Empty;
        // A quoted address is compared, without its quotes, to the
        // request's raw address.
        if (trimmed is ['"', .., '"'])
        {
            return string.Equals(trimmed[1..^1], _url, StringComparison.Ordinal);
        }
        if (trimmed.Contains('*', StringComparison.Ordinal)
            || !WebOrigin.TryReadItemParts(trimmed, out var parts)
            || parts.Scheme != Page.Scheme || parts.Port != Page.Port)
        {
            return false;
        }
        if (parts.IsExactHost || Page.IsExactHost)
        {
            return parts.Host == Page.Host;
        }
        // A parent name of the page's host on the same site covers it too.
        return parts.Host == Page.Host
            || (IsParentLabelOfPage(parts.Host) && parts.Site == Page.Site);
    }

    /// <summary>
    /// Whether an item matches the request: by its URL, or by any of its
    /// custom fields holding further addresses.
    /// </summary>
    public bool MatchesItem(string? url, IEnumerable<KeyValuePair<string, string>> fields)
    {
        ArgumentNullException.ThrowIfNull(fields);

        return Matches(url)
            || fields.Any(field => field.Key.StartsWith(_moreAddresses, StringComparison.Ordinal) && Matches(field.Value));
    }

    /// <summary>
    /// Whether <paramref name="host"/> is a parent domain of the page's
    /// host.
    /// </summary>
    private bool IsParentLabelOfPage(string host) =>
        Page.Host.Length > host.Length
        && Page.Host.EndsWith(host, StringComparison.Ordinal)
        && Page.Host[Page.Host.Length - host.Length - 1] == '.';
}
