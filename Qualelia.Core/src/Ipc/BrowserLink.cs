/*
 * Wraps the app's hub pipe so the browser side can send one request and take one reply per
 * exchange. A single read is always pending, started in the constructor and restarted only after
 * an exchange takes its frame, so every reply pairs with the request just written. The typed
 * request methods encode their record, pass the bytes through ExchangeAsync, which erases them
 * afterwards, and decode the returned frame. Any failure, cancellation or disconnect marks the
 * link spent, and every later exchange then returns null without touching the pipe.
 */
using System.IO.Pipes;
using System.Security.Cryptography;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Ipc;

/// <summary>
/// A browser-side connection to the app's hub pipe that carries one request at a time.
/// </summary>
/// <remarks>
/// The link keeps exactly one read pending on the pipe. <see cref="ExchangeAsync"/> writes one
/// request and takes that pending read as its response, then starts the next read. A null read
/// is the connection's disconnect, and any failure during an exchange leaves the link spent.
/// The caller remains responsible for disposing the link.
/// </remarks>
public sealed class BrowserLink : IAsyncDisposable
{
    /// <summary>
    /// Owned by the link and disposed with it; the framer reads and writes through it.
    /// </summary>
    readonly NamedPipeClientStream _pipe;
    readonly MessageFramer _framer;
    /// <summary>
    /// The one outstanding read. It yields a frame, or null once the connection ends, and is
    /// replaced only after an exchange consumes it.
    /// </summary>
    Task<byte[]?> _next;
    /// <summary>
    /// 1 while an exchange runs and 0 otherwise, switched with Interlocked so a second concurrent
    /// exchange is detected rather than interleaved.
    /// </summary>
    int _exchanging;
    /// <summary>
    /// Set by a disconnect or a failed exchange. It is never cleared, so a spent link stays spent.
    /// </summary>
    bool _spent;
    bool _disposed;

    BrowserLink(NamedPipeClientStream pipe)
    {
        _pipe = pipe;
        _framer = new MessageFramer(pipe, false);
        // The read starts at once, so a frame the app sends before any request settles this read
        // outside an exchange, and IsSpent then reports the link spent.
        _next = ReadNext();
    }

    /// <summary>
    /// Completes when the pending read settles: a frame arrives, or the connection ends.
    /// </summary>
    public Task Ended => _next;

    /// <summary>True once the link can carry no further exchange: an exchange failed or met the
    /// disconnect, the link was disposed, or its pending read settled outside an exchange.</summary>
    public bool IsSpent => _spent || _disposed
        || (Volatile.Read(ref _exchanging) == 0 && _next.IsCompleted);

    /// <summary>Connects to the app's hub pipe, or returns null while no app is listening.</summary>
    public static async ValueTask<BrowserLink?> TryConnectAsync(
        string pipeName, TimeSpan timeout, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(pipeName);
        // A null pipe means nothing connected within the timeout, so there is nothing to wrap or
        // dispose.
        var pipe = await ApproverClient.ConnectPipeAsync(pipeName, timeout, cancellationToken)
            .ConfigureAwait(false);
        return pipe is null ? null : new BrowserLink(pipe);
    }

    public async ValueTask<AttachReply?> AttachAsync(AttachRequest request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        // ExchangeAsync yields null when the link is spent, the request is too long or the
        // exchange failed, and that null goes to the decode step like any frame.
        return ApproverProtocol.Decoded(
            await ExchangeAsync(ApproverProtocol.Encode(request), cancellationToken).ConfigureAwait(false),
            ApproverProtocol.TryDecode);
    }

    public async ValueTask<BrowserReply?> PairAsync(BrowserPairRequest request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Pair, check, show and lock all answer with the same reply shape, so they share the Reply
        // helper.
        return Reply(await ExchangeAsync(ApproverProtocol.Encode(request), cancellationToken).ConfigureAwait(false));
    }

    public async ValueTask<BrowserReply?> CheckAsync(BrowserCheckRequest request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        return Reply(await ExchangeAsync(ApproverProtocol.Encode(request), cancellationToken).ConfigureAwait(false));
    }

    public async ValueTask<BrowserListReply?> ListAsync(BrowserListRequest request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        return ApproverProtocol.Decoded(
            await ExchangeAsync(ApproverProtocol.Encode(request), cancellationToken).ConfigureAwait(false),
            ApproverProtocol.TryDecode);
    }

    public async ValueTask<BrowserFillReply?> ReleaseAsync(BrowserReleaseRequest request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        return ApproverProtocol.Decoded(
            await ExchangeAsync(ApproverProtocol.Encode(request), cancellationToken).ConfigureAwait(false),
            ApproverProtocol.TryDecode);
    }

    public async ValueTask<BrowserReply?> ShowAsync(BrowserShowRequest request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        return Reply(await ExchangeAsync(ApproverProtocol.Encode(request), cancellationToken).ConfigureAwait(false));
    }

    public async ValueTask<BrowserReply?> LockAsync(BrowserLockRequest request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        return Reply(await ExchangeAsync(ApproverProtocol.Encode(request), cancellationToken).ConfigureAwait(false));
    }

    public async ValueTask DisposeAsync()
    {
        // A second call returns here, so the pipe and framer are released once.
        if (_disposed) return;
        _disposed = true;
        // The framer is disposed before the pipe it wraps.
        _framer.Dispose();
        await _pipe.DisposeAsync().ConfigureAwait(false);
        // The read this link left pending observes the closed pipe and settles; its exception,
        // if any, is observed here.
        _ = _next.ContinueWith(static read => read.Exception, TaskScheduler.Default);
    }

    static BrowserReply? Reply(byte[]? frame) =>
        ApproverProtocol.Decoded(frame, ApproverProtocol.TryDecode);

    /// <summary>
    /// The read takes no caller token because it outlives any one exchange; cancelling it with a
    /// caller's token would lose the read that later exchanges depend on.
    /// </summary>
    Task<byte[]?> ReadNext() => _framer.ReadAsync(CancellationToken.None).AsTask();

    /// <summary>
    /// The request array comes from Encode inside this class, so the link owns it and may overwrite
    /// it. It is zeroed even when the exchange refuses it for length or a spent link.
    /// </summary>
    async ValueTask<byte[]?> ExchangeAsync(byte[] request, CancellationToken cancellationToken)
    {
        try { return await ExchangeOnceAsync(request, cancellationToken).ConfigureAwait(false); }
        finally
        {
            // The encoded request may carry secrets; it is erased once the exchange is over,
            // whatever its outcome.
            CryptographicOperations.ZeroMemory(request);
        }
    }

    async ValueTask<byte[]?> ExchangeOnceAsync(byte[] request, CancellationToken cancellationToken)
    {
        // A request over 65535 bytes is refused with null before anything is written, and this
        // refusal alone does not spend the link.
        if (IsSpent || request.Length > 65535) return null;
        // This throw sits outside the try, so it reaches the caller and leaves _exchanging at 1
        // for the exchange that already owns it.
        if (Interlocked.Exchange(ref _exchanging, 1) == 1)
            throw new InvalidOperationException(
                "two exchanges were started on one browser link; the relay makes one at a time");
        try
        {
            // A token already cancelled sends nothing, but the cancellation is still caught below
            // and spends the link.
            cancellationToken.ThrowIfCancellationRequested();
            await _framer.WriteAsync(request, cancellationToken).ConfigureAwait(false);
            // Cancelling here abandons the wait but not the read. The reply could still arrive
            // later and would be taken as the answer to the next request, which is why
            // cancellation spends the link.
            var response = await _next.WaitAsync(cancellationToken).ConfigureAwait(false);
            // A null read is the connection's disconnect: nothing else is coming, and the link
            // is spent.
            if (response is null)
            {
                _spent = true;
                return null;
            }
            // The next read starts only after this frame is taken, which keeps exactly one read
            // pending between exchanges.
            _next = ReadNext();
            return response;
        }
        catch (Exception exception)
            when (exception is IOException or ObjectDisposedException
                or OperationCanceledException or InvalidOperationException)
        {
            // A link is spent by any failure on it: its reader is gone, or the exchange was
            // cancelled.
            _spent = true;
            // Failures of these kinds return null instead of throwing; any other exception type
            // still reaches the caller.
            return null;
        }
        finally
        {
            // Cleared last, after _next has been replaced or _spent set, so IsSpent never sees an
            // idle link holding the already consumed read.
            Volatile.Write(ref _exchanging, 0);
        }
    }
}

/// <summary>Asks the app to pair a browser, identified by its key.</summary>
public sealed record BrowserPairRequest(string IdentificationKey)
{
    /// <summary>Empty means try every vault; a name scopes the offer to exactly one.</summary>
    public string Vault { get; init; } = string.Empty;

    /// <summary>The browser connection the request belongs to.</summary>
    public string Session { get; init; } = string.Empty;

    /// <summary>Leaves the identification key out of the text form.</summary>
    public override string ToString() =>
        $"BrowserPairRequest {{ Vault = {Vault}, Session = {Session} }}";
}

/// <summary>Carries a browser's pairing and identification key for checking.</summary>
public sealed record BrowserCheckRequest(string Pairing, string IdentificationKey)
{
    /// <summary>The vault the browser paired with; empty when the browser names none.</summary>
    public string Vault { get; init; } = string.Empty;

    /// <summary>See <see cref="BrowserPairRequest.Session"/>.</summary>
    public string Session { get; init; } = string.Empty;

    /// <summary>Leaves the identification key out of the text form.</summary>
    public override string ToString() =>
        $"BrowserCheckRequest {{ Pairing = {Pairing}, Vault = {Vault}, Session = {Session} }}";
}

/// <summary>Asks for credentials matching one address, without taking them.</summary>
/// <remarks>
/// Names come back before anything is released; the secret of a chosen credential is asked for
/// separately.
/// </remarks>
public sealed record BrowserListRequest(string Pairing, string IdentificationKey, string Url)
{
    /// <summary>
    /// The page's own submit address. Unset or empty asks for exactly the address
    /// <see cref="Url"/> names.
    /// </summary>
    public string SubmitUrl { get; init; }

    /// <summary>
    /// Empty lets every open vault answer; a name restricts the listing to that vault, the one
    /// the browser paired with.
    /// </summary>
    public string Vault { get; init; } = string.Empty;

    /// <summary>See <see cref="BrowserPairRequest.Session"/>.</summary>
    public string Session { get; init; } = string.Empty;

    /// <summary>Leaves the identification key, vault and session out of the text form.</summary>
    public override string ToString() =>
        $"BrowserListRequest {{ Pairing = {Pairing}, Url = {Url}, SubmitUrl = {SubmitUrl} }}";
}

/// <summary>One candidate an app offers to one browser: identity only, nothing usable.</summary>
public sealed record BrowserLoginName(string Uuid, string Title, string Username)
{
    /// <summary>The vault holding this candidate.</summary>
    public string Vault { get; init; } = string.Empty;
}

/// <summary>The answer to a <see cref="BrowserListRequest"/>.</summary>
public sealed record BrowserListReply(BrowserOutcome Outcome, string Reason)
{
    /// <summary>The address of the page this answer describes.</summary>
    public string Site { get; init; } = string.Empty;

    /// <summary>The credentials matching the address, each carrying its vault.</summary>
    public IReadOnlyList<BrowserLoginName> Names { get; init; } = Array.Empty<BrowserLoginName>();

    /// <summary>Vaults that answered locked, whose matches were withheld.</summary>
    public IReadOnlyList<string> LockedVaults { get; init; } = Array.Empty<string>();

    /// <summary>A warning to show with the answer; empty when there is none.</summary>
    public string Warning { get; init; } = string.Empty;
}
