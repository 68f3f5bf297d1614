/*
 * Sets out the browser surface: why an address cannot be looked up, and what an extension can ask
 * of the vault, from pairing and checking to listing, releasing a fill and opening the search
 * window. Every request also carries the browser's identity, a connection id and a cancellation
 * token, so one implementation can serve every connection.
 */
using Qualelia.Core.Audit;
using Qualelia.Core.Ipc;
using Qualelia.Core.Recommendations;
using Qualelia.Core.Recent;
using Qualelia.Core.Settings;

namespace Qualelia.Core.Browser;

/// <summary>What a link's address amounts to.</summary>
public enum LookupRefusal
{
    /// <summary>
    /// None is zero, so a default value refuses nothing.
    /// </summary>
    None,
    NotAWebPage,
    UserInfo,
    NotAscii,
    PublicSuffix,
    HttpAuthentication,
}

/// <summary>The browser's requests, shared by every program that asks.</summary>
public interface IBrowserRequests
{
    string DatabaseHash();

    ValueTask<BrowserReply> PairAsync(BrowserPairRequest request, BrowserIdentity browser, string connectionId, CancellationToken cancellationToken);

    ValueTask<BrowserReply> CheckAsync(BrowserCheckRequest request, BrowserIdentity browser, string connectionId, CancellationToken cancellationToken);

    ValueTask<BrowserListReply> ListAsync(BrowserListRequest request, BrowserIdentity browser, string connectionId, CancellationToken cancellationToken);

    ValueTask<BrowserFillReply> ReleaseAsync(BrowserReleaseRequest request, BrowserIdentity browser, string connectionId, CancellationToken cancellationToken);

    ValueTask<BrowserReply> ShowAsync(BrowserShowRequest request, BrowserIdentity browser, string connectionId, CancellationToken cancellationToken);
}
