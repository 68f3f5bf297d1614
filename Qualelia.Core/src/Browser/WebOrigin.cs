/*
 * Reads a browser URL or an account entry's address into an origin of scheme, host and port, and
 * refuses anything that is not plain http or https with an ASCII host and a valid port. TryRead
 * and TryReadItem both lead into TryReadParts. It cuts the authority out of the URL, then TrySplit
 * separates and normalises the host and TryReadPort settles the port. The resulting Parts value is
 * copied by the private constructor. Addresses, localhost and single labels naming no public
 * suffix compare on themselves, and every other name compares on its registrable domain, which is
 * worked out once when the origin is built.
 */
using System.Buffers;
using System.Globalization;

namespace Qualelia.Core.Browser;

/// <summary>An origin, the scheme, host, and port a page runs on.</summary>
/// <remarks>An address, or a name with no domain to it, is compared as itself, and any other name on its
/// registrable domain. Internationalised names are accepted only in their ASCII form, and qualelia does not
/// turn non-ASCII letters into it.</remarks>
public sealed record WebOrigin
{
    private const string SchemeSeparator = "://";
    private const string HttpsScheme = "https";

    /// <summary>
    /// A backslash ends the authority just as a slash, query or fragment does, so text after it is
    /// never read as host or port.
    /// </summary>
    private static readonly SearchValues<char> _authorityEnds = SearchValues.Create("/?#\\");

    private readonly string _scheme;
    private readonly string _host;
    private readonly int _port;
    private readonly string _site;
    private readonly bool _isExact;
    private readonly bool _single;

    private WebOrigin(Parts parts)
    {
        _scheme = parts.Scheme;
        _host = parts.Host;
        _port = parts.Port;
        _isExact = parts.IsExactHost;
        _single = parts.IsSingleLabel;
        // Parts.Site consults the public suffix list here, once per origin, unless the host
        // compares on itself.
        _site = parts.Site;
    }

    /// <summary>Gets the scheme, http or https, lower case.</summary>
    public string Scheme => _scheme;

    /// <summary>Gets the host, lower case, with a bracketed IPv6 address in place of its own colons.</summary>
    public string Host => _host;

    /// <summary>Gets the port, the scheme's own where the URL names none.</summary>
    public int Port => _port;

    /// <summary>Gets what the origin is compared on, without its port.</summary>
    /// <remarks>The registrable domain of a name, or the host itself where it is an address or a name
    /// with no domain to it.</remarks>
    public string Site => _site;

    /// <summary>Gets a value indicating whether the host overlooks the public suffix list, so what it is
    /// compared on is the host itself.</summary>
    internal bool IsExactHost => _isExact;

    /// <summary>Gets a value indicating whether the host is a single label that names no public suffix.</summary>
    public bool IsSingleLabel => _single;

    /// <summary>Renders the origin as one.</summary>
    /// <returns>The scheme, the host, and the port, never the path the origin was read from.</returns>
    public override string ToString() => Scheme + SchemeSeparator + Host + ':' + Port.ToString(CultureInfo.InvariantCulture);

    internal static bool IsOrigin(string text) => TryRead(text, out WebOrigin? origin, out _)
        && string.Equals(origin.ToString(), text, StringComparison.Ordinal);

    internal static bool TryRead(
        [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] string? url,
        [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out WebOrigin? origin,
        out LookupRefusal refusal)
    {
        // On failure the refusal is UserInfo, NotAscii, or NotAWebPage for every other cause, a
        // bad host or port included.
        if (!TryReadParts(url, out Parts parts, out refusal))
        {
            origin = null;
            return false;
        }

        origin = new WebOrigin(parts);
        return true;
    }

    /// <summary>Reads one account entry's address as an origin.</summary>
    /// <param name="address">An address as the publisher wrote it, with or without a scheme.</param>
    /// <param name="origin">The origin the address names.</param>
    /// <returns>true where the address names one the search may reach for.</returns>
    /// <remarks>Counterpart to <see cref="TryRead(string?, out WebOrigin?, out LookupRefusal)"/>, which reads
    /// the URL a browser reports; an address here may leave its scheme out, and https is then assumed.</remarks>
    public static bool TryReadItem(string address, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out WebOrigin? origin)
    {
        // A null address throws rather than returning false.
        ArgumentNullException.ThrowIfNull(address);
        if (!TryReadItemParts(address, out Parts parts))
        {
            origin = null;
            return false;
        }

        origin = new WebOrigin(parts);
        return true;
    }

    internal static bool TryReadItemParts(string address, out Parts parts)
    {
        if (!address.Contains(SchemeSeparator, StringComparison.Ordinal))
        {
            // A colon followed by anything but a port names a scheme other than the web's, and assuming
            // https on it would file the address under an origin it never meant.
            if (NamesAScheme(address))
            {
                parts = default;
                return false;
            }

            address = HttpsScheme + SchemeSeparator + address;
        }

        // The refusal is dropped: an entry's address either yields an origin or is skipped.
        return TryReadParts(address, out parts, out _);
    }

    private static bool TryReadParts([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] string? url, out Parts parts, out LookupRefusal refusal)
    {
        parts = default;
        refusal = LookupRefusal.NotAWebPage;
        // Any whitespace or control character anywhere in the URL, not only in the host, refuses
        // it.
        if (string.IsNullOrEmpty(url) || url.Any(character => char.IsWhiteSpace(character) || char.IsControl(character)))
        {
            return false;
        }

        int separator = url.IndexOf(SchemeSeparator, StringComparison.Ordinal);
        if (separator < 0)
        {
            return false;
        }

        string scheme = url[..separator];
        int port;
        if (scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
        {
            scheme = Uri.UriSchemeHttps;
            port = 443;
        }
        else if (scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase))
        {
            scheme = Uri.UriSchemeHttp;
            port = 80;
        }
        else
        {
            // Every page but these two schemes is not a web page to look accounts up for.
            return false;
        }

        string authority = url[(separator + SchemeSeparator.Length)..];
        int end = authority.AsSpan().IndexOfAny(_authorityEnds);
        if (end >= 0)
        {
            authority = authority[..end];
        }

        // A userinfo part, which carries the password a URL has no right to.
        if (authority.Contains('@', StringComparison.Ordinal))
        {
            // Checked before the host is split, so a URL carrying userinfo is refused on that
            // ground even when its host would also fail.
            refusal = LookupRefusal.UserInfo;
            return false;
        }

        // Only the ASCII, punycoded form of a name is read, not the display form.
        if (!System.Text.Ascii.IsValid(authority))
        {
            refusal = LookupRefusal.NotAscii;
            return false;
        }

        // A failure here keeps the NotAWebPage refusal set at the top.
        if (!TrySplit(authority, out string host, out bool isExact, out string? portText)
            || !TryReadPort(portText, port, out port))
        {
            return false;
        }

        // A single label that is itself a public suffix is not compared as a name of its own.
        bool single = !isExact && !host.Contains('.', StringComparison.Ordinal) && !PublicSuffixList.Names(host);
        // IsExactHost also covers a single label such as "intranet" that names no public suffix; a
        // single label the list does name, and any dotted name, compares on its registrable
        // domain.
        parts = new Parts(scheme, host, port, isExact || single, single);
        refusal = LookupRefusal.None;
        return true;
    }

    private static bool NamesAScheme(string text)
    {
        // Only the part before any path, query or fragment is examined, so a colon later in the
        // address does not count.
        int end = text.AsSpan().IndexOfAny('/', '?', '#');
        string head = end < 0 ? text : text[..end];
        int colon = head.IndexOf(':', StringComparison.Ordinal);
        // A colon followed only by digits, or by nothing, reads as a port: "mailto:x" names a
        // scheme, "host:8080" and "host:" do not, and a bracketed host never does.
        return !head.StartsWith('[') && colon >= 0 && !head[(colon + 1)..].All(char.IsAsciiDigit);
    }

    private static bool TrySplit(string authority, out string host, out bool isExactHost, out string? portText)
    {
        isExactHost = false;
        portText = null;
        if (authority.StartsWith('['))
        {
            // Without a closing bracket the host stays empty, which TryCanonicalIPv6 then refuses
            // for being shorter than three characters.
            int close = authority.IndexOf(']', StringComparison.Ordinal);
            string rest = close < 0 ? string.Empty : authority[(close + 1)..];
            host = close < 0 ? string.Empty : authority[..(close + 1)];
            if (rest.Length > 0)
            {
                // Anything after the bracket other than a colon and port, such as "[::1]x",
                // refuses the host.
                if (rest[0] != ':')
                {
                    return false;
                }

                portText = rest[1..];
            }

            isExactHost = true;
            return TryCanonicalIPv6(host, out host);
        }

        // The first colon splits host from port, so "a:1:2" leaves "1:2" as port text, which
        // TryReadPort refuses.
        int colon = authority.IndexOf(':', StringComparison.Ordinal);
        host = (colon < 0 ? authority : authority[..colon]).ToLowerInvariant();
        portText = colon < 0 ? null : authority[(colon + 1)..];
        string[] labels = host.Split('.');
        // Empty labels are refused, which covers an empty host, a leading or trailing dot and
        // "a..b"; after lowercasing only ASCII letters, digits, hyphen, dot and underscore may
        // remain.
        if (Array.Exists(labels, label => label.Length == 0)
            || !host.All(character => char.IsAsciiLetterLower(character) || char.IsAsciiDigit(character)
                || character is '-' or '.' or '_'))
        {
            return false;
        }

        // localhost is named rather than left to the rule of a single label, so it stays an address
        // whatever the label check above ever comes to allow.
        if (host == "localhost")
        {
            isExactHost = true;
            return true;
        }

        // A last label of digits makes the host an IPv4 address, which must then be written dotted decimal.
        if (labels[^1].All(char.IsAsciiDigit))
        {
            isExactHost = true;
            // A name such as "example.123" is refused here, since its last label is digits but it
            // is not four decimal labels.
            return IsDottedDecimal(labels);
        }

        return true;
    }

    private static bool IsDottedDecimal(string[] labels) => labels.Length == 4
        && labels.All(label => label.Length <= 3 && label.All(char.IsAsciiDigit)
            && (label.Length == 1 || label[0] != '0') && int.Parse(label, CultureInfo.InvariantCulture) <= 255);

    // One canonical form per address, however the URL wrote it: lowercase and the compressed form.
    // https://url.spec.whatwg.org/
    private static bool TryCanonicalIPv6(string bracketed, out string canonical)
    {
        canonical = string.Empty;
        // A zone index, marked by '%', is refused, and System.Uri must itself recognise the
        // bracketed text as IPv6; its Host then gives the bracketed, lowercase, compressed form.
        if (bracketed.Length < 3
            || bracketed.Contains('%', StringComparison.Ordinal)
            || !Uri.TryCreate(Uri.UriSchemeHttp + SchemeSeparator + bracketed + "/", UriKind.Absolute, out Uri? parsed)
            || parsed.HostNameType != UriHostNameType.IPv6)
        {
            return false;
        }

        canonical = parsed.Host;
        return true;
    }

    private static bool TryReadPort(string? portText, int defaultPort, out int port)
    {
        port = defaultPort;
        if (portText is null)
        {
            return true;
        }

        // A port is digits and nothing else: no sign, a space, an empty port, and no value above what an
        // endpoint can be given, so the origin a URL is filed under is the one its traffic actually uses.
        if (portText.Length is > 0 and <= 5
            && portText.All(char.IsAsciiDigit)
            && int.TryParse(portText, NumberStyles.None, CultureInfo.InvariantCulture, out port))
        {
            // "0" and values above 65535 parse but are refused; the five-digit cap keeps the parse
            // within int.
            return port is > 0 and <= 65535;
        }

        return false;
    }

    /// <summary>The parts of an origin as they are read, before they become one.</summary>
    /// <param name="Scheme">http or https, lower case.</param>
    /// <param name="Host">The host, lower case, with a bracketed IPv6 address in place of its colons.</param>
    /// <param name="Port">The port, the scheme's default where the URL named none.</param>
    /// <param name="IsExactHost">Whether the host overlooks the public suffix list and compares on itself.</param>
    /// <param name="IsSingleLabel">Whether the host names no domain at all.</param>
    internal readonly record struct Parts(string Scheme, string Host, int Port, bool IsExactHost, bool IsSingleLabel)
    {
        /// <summary>Gets what the origin is compared on, without its port.</summary>
        public string Site => IsExactHost ? Host : PublicSuffixList.RegistrableDomain(Host);
    }
}
