/*
 * Writes and reads the text of a share link: {page}/{id}#{key}. The id names the envelope on the
 * server; the key, after the #, never leaves this machine (a browser does not send the fragment).
 */
namespace Qualelia.Core.Sharing;

/// <summary>The text of a share link.</summary>
public static class ShareLink
{
    /// <summary>The link to <paramref name="id"/> on <paramref name="page"/>, with <paramref name="key"/> after the #.</summary>
    public static string Make(Uri page, string id, string key) =>
        page.GetLeftPart(UriPartial.Authority) + "/" + id + "#" + key;

    /// <summary>Takes an http(s) link apart into its id (the one path segment) and key (the fragment).</summary>
    public static bool TryParse(string text, out string id, out string key)
    {
        id = key = string.Empty;
        if (!Uri.TryCreate(text, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
        {
            return false;
        }
        var path = uri.AbsolutePath.Trim('/');
        var fragment = uri.Fragment.TrimStart('#');
        if (path.Length == 0 || path.Contains('/') || fragment.Length == 0 || uri.Query.Length > 0
            || !IsToken(path) || !IsToken(fragment))
        {
            return false;
        }
        (id, key) = (path, fragment);
        return true;
    }

    /// <summary>Letters, digits, - and _, up to 64: the alphabet of base64url and of the server's ids.</summary>
    private static bool IsToken(string value) =>
        value.Length <= 64 && value.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_');
}
