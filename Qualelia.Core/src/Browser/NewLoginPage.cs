/*
 * Derives the website and title under which a new login is filed from a page address read by
 * WebOrigin, and gives empty strings when the address cannot be read.
 */
namespace Qualelia.Core.Browser;

/// <summary>
/// The website and title a new login for a page is filed under.
/// </summary>
public sealed record NewLoginPage(string Website, string Title)
{
    /// <summary>
    /// No page at all.
    /// </summary>
    public static NewLoginPage None { get; } = new(string.Empty, string.Empty);

    /// <summary>
    /// Reads an address as its scheme and host, keeping the port unless it
    /// is the default (443 for https, 80 otherwise), titled by its site or
    /// else its host; <see cref="None"/> when the address cannot be read.
    /// </summary>
    public static NewLoginPage Of(string url)
    {
        if (!WebOrigin.TryRead(url, out var origin, out _))
        {
            return None;
        }
        var defaultPort = string.Equals(origin.Scheme, Uri.UriSchemeHttps, StringComparison.Ordinal) ? 443 : 80;
        return new(
            origin.Port == defaultPort ? $"{origin.Scheme}://{origin.Host}" : origin.ToString(),
            origin.Site ?? origin.Host);
    }
}
