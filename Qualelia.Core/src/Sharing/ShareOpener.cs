/*
 * Reaches a share on the server its address names, either to read its state (PeekAsync) or to
 * spend a view and decrypt it (OpenAsync). Both first ask for the share's status through a client
 * rebound to the address's endpoint. Both turn a transport failure or a missing share into the
 * same ShareOpened results. Opening then tests the key and passphrase locally before it asks the
 * server for the envelope, and decrypts only what comes back. The optional account store supplies
 * the account a peek would open as, and drops a token the server refused.
 */
using Qualelia.Core.Account;

namespace Qualelia.Core.Sharing;

/// <summary>
/// Two ways to reach a share: <b>peeking</b> (what is this share: views, expiry,
/// whether it needs a passphrase, while the count stays whole) and <b>opening</b>
/// (check the key, spend the view, decrypt). Opening reports every way it ends in
/// one vocabulary; the transport describes its own failures in its terms and the
/// mapping is concentrated in one place.
/// </summary>
public sealed class ShareOpener {
    private readonly ShareClient _client;
    /// <summary>
    /// Optional, and every use goes through ?., so without a store a peek names no account and a
    /// refused token is not forgotten.
    /// </summary>
    private AccountStore _accounts;

    /// <summary>An account link was opened while its sign-in had lapsed: it
    /// opened nothing, no view was used and the window asks for a sign-in again.</summary>
    public const string SignInExpiredMessage =
        "your qualelia sign-in has expired, so the link did not open; sign in again to open it as you; no view was used";

    /// <summary>
    /// Appended to failures that happened before any view could be spent.
    /// </summary>
    private const string _noViewUsed = "; no view was used";

    public ShareOpener(ShareClient client, AccountStore accounts = null) {
        _accounts = accounts;
        _client = client ?? throw new ArgumentNullException(nameof(client));
    }

    /// <summary>
    /// The share's state alone: no view spent, the passphrase unused, whether a
    /// passphrase is needed at all. The same outcomes as opening, told in the
    /// same words.
    /// </summary>
    public async Task<ShareOpened> PeekAsync(ShareAddress address, CancellationToken ct = default) {
        ArgumentNullException.ThrowIfNull(address);

        // The client rebound to this link's server; every request below goes through it rather
        // than through _client.
        ShareClient client = _client.WithEndpoint(address.Endpoint);
        (ShareStatus status, ShareFailure failure) = await client.StatusAsync(address.Id, ct).ConfigureAwait(false);

        // A transport failure, or a reply with no status, ends here before anything could spend a
        // view.
        if (failure != ShareFailure.None || status == null) {
            return new ShareOpened(ShareOpenEnd.Failed, null, null,
                client.Describe(failure) + _noViewUsed);
        }

        if (!status.Exists) {
            return new ShareOpened(
                ShareOpenEnd.Gone,
                null,
                null,
                "this link no longer opens: it was opened as many times as it allows, it expired, or its sender revoked it");
        }

        // When no passphrase is needed the peek reports Opened with no payload, meaning the link
        // would open as it stands.
        return new ShareOpened(
            status.NeedsPassphrase ? ShareOpenEnd.NeedsPassphrase : ShareOpenEnd.Opened,
            null,
            status.ViewsLeft,
            status.NeedsPassphrase ? "this link needs the passphrase its sender gave you" : string.Empty) {
            ExpiresAt = status.ExpiresAt,
            SharedBy = status.SharedBy,

            // Only a link on the default server could be opened as the account:
            // one on another server is never opened with the account's sign-in.
            OpensAs = address.IsElsewhere ? null : _accounts?.Read(),
        };
    }

    /// <summary>
    /// Opens the share: checks the key, spends a view and decrypts the payload,
    /// or says why not.
    /// </summary>
    /// <param name="passphrase">Empty and not needed when the link carries no passphrase.</param>
    public async Task<ShareOpened> OpenAsync(ShareAddress address, ReadOnlyMemory<char> passphrase, SignedInAccount opensAs, CancellationToken ct = default) {
        ArgumentNullException.ThrowIfNull(address);

        // The status is read afresh rather than taken from an earlier peek, so the checks below
        // work on the share as it is now.
        ShareClient client = _client.WithEndpoint(address.Endpoint);
        (ShareStatus status, ShareFailure failure) = await client.StatusAsync(address.Id, ct).ConfigureAwait(false);

        if (failure != ShareFailure.None || status == null) {
            return new ShareOpened(ShareOpenEnd.Failed, null, null, client.Describe(failure) + _noViewUsed);
        }

        if (!status.Exists) {
            return new ShareOpened(
                ShareOpenEnd.Gone,
                null,
                null,
                "this link no longer opens: it was opened as many times as it allows, it expired, or its sender revoked it");
        }

        // Asked for before any key check or server open, so a missing passphrase costs no view.
        if (status.NeedsPassphrase && passphrase.IsEmpty) {
            return new ShareOpened(
                ShareOpenEnd.NeedsPassphrase,
                null,
                status.ViewsLeft,
                "this link needs the passphrase its sender gave you");
        }

        // The key and passphrase are tested on this machine against the status's check value
        // before any view is spent. With a passphrase, the fault is put on the passphrase. Without
        // one, it can only be the key. When the status carries no check value this test is
        // skipped.
        if (status.Check != null && !ShareCrypto.TryCheck(status.Check, address.Key, passphrase.Span, out _)) {
            return status.NeedsPassphrase
                ? new ShareOpened(ShareOpenEnd.WrongPassphrase, null, status.ViewsLeft,
                    "that passphrase does not open this link; no view was used")            // Free: the envelope stays where it is.
                : new ShareOpened(ShareOpenEnd.Failed, null, status.ViewsLeft,
                    "the link's key does not open this share; it may have been copied incompletely");
        }

        // A link on the default server opens as the signed-in account, whose token
        // travels with the request; a link on another server opens as no one.
        // Taken once, before the wait, so the account that sent the request is the
        // one the result names.
        string sentToken = address.IsElsewhere ? null : opensAs?.Token;
        (ShareEnvelope travelled, ShareFailure opened) = await client.OpenAsync(address.Id, sentToken, ct).ConfigureAwait(false);

        if (travelled == null) {
            // Only a refusal of a token that was actually sent counts as a lapsed sign-in.
            // AccountRequired with no token sent falls through to the generic failure below.
            if (opened == ShareFailure.AccountRequired && sentToken != null) {
                // The token was refused: forget it so the window asks for a sign-in again.
                _accounts?.Forget(sentToken);

                return new ShareOpened(
                    ShareOpenEnd.SignInExpired,
                    null,
                    status.ViewsLeft,
                    SignInExpiredMessage) {
                    SharedBy = status.SharedBy,
                };
            }

            // Gone here means the server no longer held the share when asked to open it, so it is
            // worded like a Gone from the status read.
            return opened switch {
                ShareFailure.Gone => new ShareOpened(
                    ShareOpenEnd.Gone,
                    null,
                    null,
                    "this link no longer opens: it was opened as many times as it allows, it expired, or its sender revoked it"),

                // These may come after the server took the view, so whether one
                // was spent is not known.
                ShareFailure.ServerMissing or ShareFailure.Bad => new ShareOpened(
                    ShareOpenEnd.Failed,
                    null,
                    null,
                    client.Describe(opened) + " while the link was opening, so one of its views may have been used") {
                    Spent = ShareViewSpent.Maybe,
                },

                _ => new ShareOpened(
                    ShareOpenEnd.Failed,
                    null,
                    null,
                    client.Describe(opened) + _noViewUsed),
            };
        }

        // The status was read before this open, so one view is taken off it by hand and floored at
        // zero: 3 left becomes 2, 1 becomes 0, and a status already at 0 stays 0.
        int left = Math.Max(0, status.ViewsLeft - 1);

        // The sender named in the open's reply, else the one the status read named.
        string sharedBy = travelled.SharedBy ?? status.SharedBy;

        // Decryption failed after the server took a view.
        if (!ShareCrypto.TryOpen(travelled.Envelope, address.Key, passphrase.Span, out SharePayload payload, out string error)) {
            return new ShareOpened(
                ShareOpenEnd.Failed,
                null,
                left,
                error + (left == 0 ? "; opening it used its last view, so the link won't open again" : "; opening it used one of its views")) {
                Spent = ShareViewSpent.Yes,
                SharedBy = sharedBy,
            };
        }

        // Names the account only when its token went with the request, so a link elsewhere or an
        // open with no sign-in reports no account.
        return new ShareOpened(ShareOpenEnd.Opened, payload, left, string.Empty) {
            ExpiresAt = status.ExpiresAt,
            Spent = ShareViewSpent.Yes,
            SharedBy = sharedBy,

            // The account it opened as: the one whose sign-in went with the
            // request, or none when no sign-in did.
            OpensAs = sentToken == null ? null : opensAs,
        };
    }
}
