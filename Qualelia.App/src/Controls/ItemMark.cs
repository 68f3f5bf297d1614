/*
 * Works out how an entry is drawn from its address, its kind and whether it sits in a project. A
 * vendor tile is used when the address's site is in a fixed domain table. Otherwise a glyph name
 * comes from the kind or the host's shape, and otherwise the entry shows its letter. Of sets at
 * most one of ItemMark's two names. Nothing is cached, so every call parses the address again.
 */
using System.Collections.Frozen;
using System.Net;
using Qualelia.App.ViewModels;
using Qualelia.Core.Browser;

namespace Qualelia.App.Controls;

/// <summary>
/// How an entry is marked on screen. If <see cref="Service"/> or <see cref="Icon"/> is set,
/// that mark is shown. If neither is set, the entry gets its letter. The mark is derived
/// and never stored.
/// </summary>
internal sealed record ItemMark(string? Service, string? Icon)
{
    /// <summary>No glyph: the entry is drawn with its letter.</summary>
    internal static ItemMark Letter { get; } = new(null, null);
}

/// <summary>
/// <para>The mark an entry is drawn with.</para>
///
/// <para>A <see cref="ItemMark.Service"/> is the name of a Simple Icons vendor tile. An
/// <see cref="ItemMark.Icon"/> is the name of a geometry drawn by <see cref="KpIcon"/>.
/// Neither is stored on the entry. Both are worked out again from the address, the kind
/// and the project every time.</para>
///
/// <para>A known service takes precedence over a generic glyph.</para>
/// </summary>
internal static class ItemMarks
{
    /// <remarks>Keyed by the site of the entry's address.</remarks>
    private static readonly FrozenDictionary<string, string> _services =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            // Sorted by domain; several domains may share one mark.
            ["airbnb.com"] = "airbnb",
            ["anthropic.com"] = "anthropic",
            ["apple.com"] = "apple",
            ["asana.com"] = "asana",
            ["atlassian.com"] = "atlassian",
            ["auth0.com"] = "auth0",
            ["backblaze.com"] = "backblaze",
            ["bitbucket.org"] = "bitbucket",
            ["bsky.app"] = "bluesky",
            ["cash.app"] = "cashapp",
            ["circleci.com"] = "circleci",
            ["claude.ai"] = "claude",
            ["cloudflare.com"] = "cloudflare",
            ["coinbase.com"] = "coinbase",
            ["datadoghq.com"] = "datadog",
            ["digitalocean.com"] = "digitalocean",
            ["discord.com"] = "discord",
            ["docker.com"] = "docker",
            ["dropbox.com"] = "dropbox",
            ["duckduckgo.com"] = "duckduckgo",
            ["ebay.com"] = "ebay",
            ["epicgames.com"] = "epicgames",
            ["etsy.com"] = "etsy",
            ["facebook.com"] = "facebook",
            ["figma.com"] = "figma",
            ["firebase.com"] = "firebase",
            ["fly.io"] = "flydotio",
            ["github.com"] = "github",
            ["gitlab.com"] = "gitlab",
            ["gmail.com"] = "gmail",
            ["godaddy.com"] = "godaddy",
            ["google.com"] = "google",
            ["grafana.com"] = "grafana",
            ["hashicorp.com"] = "hashicorp",
            ["hetzner.cloud"] = "hetzner",
            ["hetzner.com"] = "hetzner",
            ["hubspot.com"] = "hubspot",
            ["icloud.com"] = "icloud",
            ["instagram.com"] = "instagram",
            ["linear.app"] = "linear",
            ["mailchimp.com"] = "mailchimp",
            ["mailgun.com"] = "mailgun",
            ["mastodon.social"] = "mastodon",
            ["medium.com"] = "medium",
            ["miro.com"] = "miro",
            ["mongodb.com"] = "mongodb",
            ["namecheap.com"] = "namecheap",
            ["neon.tech"] = "neon",
            ["netflix.com"] = "netflix",
            ["netlify.com"] = "netlify",
            ["notion.com"] = "notion",
            ["notion.so"] = "notion",
            ["npmjs.com"] = "npm",
            ["okta.com"] = "okta",
            ["ovh.com"] = "ovh",
            ["ovhcloud.com"] = "ovh",
            ["pagerduty.com"] = "pagerduty",
            ["patreon.com"] = "patreon",
            ["paypal.com"] = "paypal",
            ["pinterest.com"] = "pinterest",
            ["planetscale.com"] = "planetscale",
            ["playstation.com"] = "playstation",
            ["postgresql.org"] = "postgresql",
            ["proton.me"] = "proton",
            ["protonmail.com"] = "proton",
            ["railway.com"] = "railway",
            ["reddit.com"] = "reddit",
            ["redis.io"] = "redis",
            ["render.com"] = "render",
            ["resend.com"] = "resend",
            ["revolut.com"] = "revolut",
            ["sentry.io"] = "sentry",
            ["shopify.com"] = "shopify",
            ["signal.org"] = "signal",
            ["spotify.com"] = "spotify",
            ["steamcommunity.com"] = "steam",
            ["steampowered.com"] = "steam",
            ["stripe.com"] = "stripe",
            ["substack.com"] = "substack",
            ["supabase.com"] = "supabase",
            ["tailscale.com"] = "tailscale",
            ["telegram.org"] = "telegram",
            ["terraform.io"] = "terraform",
            ["tiktok.com"] = "tiktok",
            ["trello.com"] = "trello",
            ["twitch.tv"] = "twitch",
            ["twitter.com"] = "x",
            ["uber.com"] = "uber",
            ["venmo.com"] = "venmo",
            ["vercel.com"] = "vercel",
            ["vultr.com"] = "vultr",
            ["whatsapp.com"] = "whatsapp",
            ["wise.com"] = "wise",
            ["wordpress.com"] = "wordpress",
            ["wordpress.org"] = "wordpress",
            ["x.com"] = "x",
            ["youtube.com"] = "youtube",
            ["zapier.com"] = "zapier",
            ["zoom.com"] = "zoom",
            ["zoom.us"] = "zoom",
        }.ToFrozenDictionary(StringComparer.Ordinal);

    /// <summary>Every <see cref="ItemMark.Service"/> name this map can produce, each
    /// once.</summary>
    internal static IEnumerable<string> Services => _services.Values.Distinct(StringComparer.Ordinal);

    /// <remarks>A known service comes first. Otherwise a kind with its own glyph uses that
    /// glyph. A login-like entry inside a project uses the environment glyph. Anything else
    /// falls back to what the host looks like, and then to the letter.</remarks>
    internal static ItemMark Of(string url, EntryKind kind, bool inProject)
    {
        // A null address throws. An address that cannot be read is not an error and simply yields
        // no host.
        ArgumentNullException.ThrowIfNull(url);

        // Whitespace is trimmed before parsing. When TryReadItem fails, host and site stay null,
        // so the service table and the host glyphs are skipped and only the kind can supply a
        // glyph.
        var host = WebOrigin.TryReadItem(url.Trim(), out var origin) ? origin : null;
        var site = host?.Site;
        // The lookup is ordinal, so the site must match a key exactly. Example: a site of
        // github.com gives ItemMark("github", null) whatever the kind. The table is built with the
        // indexer, so a repeated domain key would overwrite the earlier entry instead of throwing.
        if (site is not null && _services.TryGetValue(site, out var service))
        {
            return new(service, null);
        }

        // Kinds other than Password and Login take their own glyph from EntryKinds.Icon. A
        // Password or Login inside a project takes the Environment glyph instead of its host's.
        // Only a Password or Login outside a project looks at the host, and only when one was
        // read.
        var icon = kind switch
        {
            not (EntryKind.Password or EntryKind.Login) => EntryKinds.Icon(kind),
            _ when inProject => EntryKinds.Icon(EntryKind.Environment),
            _ => host is null ? null : HostIcon(host),
        };
        // A null glyph from any branch falls back to the letter.
        return icon is null ? ItemMark.Letter : new(null, icon);
    }

    /// <remarks>An address mark: `laptop` is used for localhost and loopback addresses,
    /// `ethernet-port` for any other IP address, and `house` for single-label and
    /// local-network names. Host names are classified by their shape only and are never
    /// resolved.</remarks>
    private static string? HostIcon(WebOrigin origin)
    {
        // Brackets are stripped so an IPv6 literal such as [::1] parses as an address.
        var host = origin.Host.Trim('[', ']');
        if (string.Equals(host, "localhost", StringComparison.Ordinal)
            || (IPAddress.TryParse(host, out var address) && IPAddress.IsLoopback(address)))
        {
            return "laptop";
        }

        if (address is not null)
        {
            return "ethernet-port";
        }

        // Only the name's shape is checked. nas.local, router.lan, printer.home.arpa, or a host
        // the origin reports as a single label give house. Any other host gives null, and the
        // entry falls back to its letter.
        return origin.IsSingleLabel
            || host.EndsWith(".local", StringComparison.Ordinal)
            || host.EndsWith(".lan", StringComparison.Ordinal)
            || host.EndsWith(".home.arpa", StringComparison.Ordinal)
                ? "house"
                : null;
    }
}
