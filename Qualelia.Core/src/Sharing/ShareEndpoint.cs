/*
 * Names the share and account service: the default server, taken from QUALELIA_SHARE_URL when that
 * is set (as CrashSender takes QUALELIA_CRASH_URL) and otherwise qualelia's own, the page its links
 * point at, and the check a server named in a link or a record must pass before anything is sent
 * to it: an https origin, or an http one on this machine's loopback.
 */
using System.Diagnostics.CodeAnalysis;

namespace Qualelia.Core.Sharing;

/// <summary>Where shares and the account live.</summary>
public static class ShareEndpoint
{
    /// <summary>The environment variable that points the default server elsewhere, e.g. at a stand-in on this machine.</summary>
    public const string EnvironmentVariable = "QUALELIA_SHARE_URL";

    /// <summary>qualelia's own service, used when the environment names none.</summary>
    public static Uri QualeliaApi { get; } = new("https://api.qualelia.example");

    /// <summary>The page qualelia's own links point at; their key stays after the <c>#</c>.</summary>
    public static Uri QualeliaPage { get; } = new("https://share.vaultlink.example");

    /// <summary>The server a new share goes to and the account signs in with, read from the environment on each use.</summary>
    public static Uri Default => FromEnvironment() ?? QualeliaApi;

    /// <summary>The page a link on the default server names: the server itself when the environment points elsewhere.</summary>
    public static Uri DefaultPage => FromEnvironment() ?? QualeliaPage;

    /// <summary>True when <paramref name="endpoint"/> is the default server (same scheme, host and port).</summary>
    public static bool IsDefault(Uri endpoint)
    {
        ArgumentNullException.ThrowIfNull(endpoint);
        return Uri.Compare(endpoint, Default, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
    }

    /// <summary>Reads a server's origin as recorded or named in a link: https anywhere, http only on loopback, nothing past the port.</summary>
    public static bool TryParseRecorded(string text, [NotNullWhen(true)] out Uri? endpoint)
    {
        endpoint = null;
        if (!Uri.TryCreate(text, UriKind.Absolute, out var uri) || uri.UserInfo.Length > 0
            || uri.AbsolutePath != "/" || uri.Query.Length > 0 || uri.Fragment.Length > 0)
        {
            return false;
        }
        if (uri.Scheme != Uri.UriSchemeHttps && !(uri.Scheme == Uri.UriSchemeHttp && uri.IsLoopback))
        {
            return false;
        }
        endpoint = new Uri(uri.GetLeftPart(UriPartial.Authority));
        return true;
    }

    private static Uri? FromEnvironment() =>
        TryParseRecorded(Environment.GetEnvironmentVariable(EnvironmentVariable) ?? string.Empty, out var uri) ? uri : null;
}
