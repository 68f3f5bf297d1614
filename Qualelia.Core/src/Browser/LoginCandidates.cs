/*
 * Keeps the saved items whose URL or extra-address fields match a lookup, then sorts each match
 * into a usable list or a withheld list with a readable reason. Of drives the loop and asks
 * KeptOut for a reason for each item, where a null reason means usable. Both lists keep the input
 * order, and items that do not match appear in neither.
 */
using System.Globalization;

namespace Qualelia.Core.Browser;

/// <summary>
/// KeePassXC's reply to a lookup: what answered it, and what it matched
/// but would not give over.
/// </summary>
internal static class LoginCandidates
{
    /// <summary>
    /// Splits the items matching the lookup into those that answer it and
    /// those KeePassXC keeps out: hidden, narrowed, denied to the page's
    /// or the form's host, or expired.
    /// </summary>
    internal static (IReadOnlyList<BrowserItem> Matched, IReadOnlyList<RefusedMatch> Refused) Of(
        LoginLookup lookup, IEnumerable<BrowserItem> items, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(lookup);
        ArgumentNullException.ThrowIfNull(items);

        var matched = new List<BrowserItem>();
        var refused = new List<RefusedMatch>();
        foreach (var item in items.Where(item => lookup.MatchesItem(item.Url, item.Addresses)))
        {
            var refusal = KeptOut(lookup, item, now);
            if (refusal is null)
            {
                matched.Add(item);
            }
            else
            {
                refused.Add(new(item, refusal));
            }
        }
        return (matched, refused);
    }

    /// <summary>
    /// Why KeePassXC would keep a matching item from the lookup, or
    /// <see langword="null"/> when it would not.
    /// </summary>
    private static string? KeptOut(LoginLookup lookup, BrowserItem item, DateTimeOffset now)
    {
        // The checks run in a fixed order and the first one that hits wins, so an item that is
        // both hidden and expired is reported only as hidden.
        if (item.Narrowing.HasFlag(BrowserNarrowing.Hidden))
        {
            return "KeePassXC hides it from browsers";
        }
        if (item.Narrowing.HasFlag(BrowserNarrowing.OnlyHttpAuthentication))
        {
            return "KeePassXC offers it only to HTTP authentication";
        }
        if (item.Narrowing.HasFlag(BrowserNarrowing.RestrictedToKey))
        {
            return "KeePassXC offers it only to one of its own browser connections";
        }
        // Only the page host and a cross-site form host are checked, and the reason names the
        // first denied host found.
        if (item.DeniedHosts.FirstOrDefault(
                host => host == lookup.Page.Host || host == lookup.OtherSiteForm?.Host) is { } denied)
        {
            return $"KeePassXC was told to deny it to {denied}";
        }
        // An expiry equal to now already counts as expired.
        if (item.Expires is { } expires && expires <= now)
        {
            return $"expired {expires.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss'Z'", CultureInfo.InvariantCulture)}";
        }
        return null;
    }
}
