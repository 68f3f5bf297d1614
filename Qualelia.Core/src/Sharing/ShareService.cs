/*
 * Sends, checks and revokes shares. CreateAsync reads the item (or one field of it) from the open
 * vault, seals it with ShareCrypto so only ciphertext leaves this machine, hands it to the default
 * server as the signed-in account, and records a ShareInfo in the vault; the link with its key is
 * returned once and kept nowhere. StatusAsync asks the server how the share stands, RevokeAsync
 * ends it there and forgets the record, ForgetExpired drops records whose time is up. Saving the
 * vault is the caller's.
 */
using Qualelia.Core.Account;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Sharing;

/// <summary>Sending share links and keeping the list of those sent.</summary>
public sealed class ShareService
{
    /// <summary>The largest envelope sent; a bigger item is refused here as TooLarge.</summary>
    public const int LargestEnvelope = 64 * 1024;

    private readonly ShareClient _client;
    private readonly AccountStore _accounts;
    private readonly TimeProvider _clock;

    public ShareService(ShareClient client, AccountStore accounts, TimeProvider clock)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _accounts = accounts ?? throw new ArgumentNullException(nameof(accounts));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
    }

    /// <summary>Seals the item named in <paramref name="request"/> and makes a link to it.</summary>
    public async Task<ShareOutcome> CreateAsync(Vault vault, ShareRequest request, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(request);
        if (_accounts.Read() is not { } account)
            return Failed(ShareFailure.AccountRequired, _client.Describe(ShareFailure.AccountRequired));
        if (vault.Find(request.Entry) is not { } entry)
            return Failed(ShareFailure.Refused, "that item is no longer in the vault");

        var now = _clock.GetUtcNow();
        var payload = SharePayload.Of(entry, vault.Fields(request.Entry) ?? [], request.Field, now);
        if (payload.Fields.Count == 0)
            return Failed(ShareFailure.Refused, "the item has nothing to share");
        var passphrase = request.Passphrase is { Length: > 0 } given ? given.Value : [];
        var (envelope, check, key) = ShareCrypto.Seal(payload, passphrase);
        if (envelope.Length > LargestEnvelope)
            return Failed(ShareFailure.TooLarge, _client.Describe(ShareFailure.TooLarge));

        var (id, expires, failure) = await _client.CreateAsync(account.Token, envelope, check, !passphrase.IsEmpty, request.Views, request.Ttl, ct).ConfigureAwait(false);
        if (failure != ShareFailure.None || id is null)
        {
            if (failure == ShareFailure.AccountRequired)
                _accounts.Forget(account.Token);
            return Failed(failure, _client.Describe(failure));
        }

        var info = new ShareInfo(id, _client.Endpoint, entry.Title, request.Field, request.Recipient, request.Views, now, expires);
        vault.WriteRecord(new EntryName(ShareInfo.Group, id), Agents.AcafIds.Agent, ShareInfo.RecordField, info.ToJson());
        var page = ShareEndpoint.IsDefault(_client.Endpoint) ? ShareEndpoint.DefaultPage : _client.Endpoint;
        return new ShareOutcome(true, ShareLink.Make(page, id, key), info, ShareFailure.None, string.Empty);
    }

    /// <summary>The shares this vault sent, newest first.</summary>
    public static IReadOnlyList<ShareInfo> List(Vault vault)
    {
        ArgumentNullException.ThrowIfNull(vault);
        return [.. vault.ReadRecords(ShareInfo.Group, ShareInfo.RecordField)
            .Select(record => ShareInfo.TryRead(record.Value)).OfType<ShareInfo>()
            .OrderByDescending(info => info.CreatedAt)];
    }

    /// <summary>How the share stands on its server now, with its openings when this account sent it.</summary>
    public Task<(ShareStatus? Status, ShareFailure Failure)> StatusAsync(ShareInfo info, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(info);
        // The sender's token goes only to the default server, where it also brings back who opened the link.
        var token = ShareEndpoint.IsDefault(info.Endpoint) ? _accounts.Read()?.Token : null;
        return _client.WithEndpoint(info.Endpoint).StatusAsync(info.Id, token, ct);
    }

    /// <summary>Ends the share on its server and forgets its record; the failure and its words when the server did not agree.</summary>
    public async Task<(ShareFailure Failure, string Message)> RevokeAsync(Vault vault, ShareInfo info, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(info);
        if (_accounts.Read() is not { } account)
            return (ShareFailure.AccountRequired, _client.Describe(ShareFailure.AccountRequired));
        var client = _client.WithEndpoint(info.Endpoint);
        var failure = await client.RevokeAsync(account.Token, info.Id, ct).ConfigureAwait(false);
        if (failure != ShareFailure.None)
            return (failure, client.Describe(failure));
        vault.DeleteForGood(new EntryName(ShareInfo.Group, info.Id));
        return (ShareFailure.None, string.Empty);
    }

    /// <summary>What <paramref name="failure"/> reads as for a share on <paramref name="info"/>'s server.</summary>
    public string Describe(ShareInfo info, ShareFailure failure) => _client.WithEndpoint(info.Endpoint).Describe(failure);

    /// <summary>Forgets the records of shares whose time is up.</summary>
    public ExpiredShares ForgetExpired(Vault vault)
    {
        ArgumentNullException.ThrowIfNull(vault);
        var now = _clock.GetUtcNow();
        var forgotten = List(vault).Where(info => info.ExpiresAt <= now)
            .Count(info => vault.DeleteForGood(new EntryName(ShareInfo.Group, info.Id)));
        return new ExpiredShares(forgotten, null);
    }

    private static ShareOutcome Failed(ShareFailure failure, string message) => new(false, null, null, failure, message);
}
