/*
 * Serves the approver pipe: accepts connections on the named pipe (a Unix socket off Windows),
 * reads who is at the other end, and hands each request frame of a connection to the handler
 * method for its kind, writing the reply back as one frame. Several connections are served at
 * once, since a prompt can stay up for most of a minute. A withdraw cancels the connection's
 * pending requests; the end of a connection cancels them too and tells the handler it is gone.
 * A kind outside the served set, a frame that does not read, or a handler that throws ends the
 * connection without a reply.
 */
using System.IO.Pipes;
using Qualelia.Core.Approval;
using Qualelia.Core.Clients;
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Ownership;

/// <summary>The listening end of the approver pipe for one handler.</summary>
public sealed class ApproverListener : IDisposable
{
    private static readonly IReadOnlyDictionary<string, ApproverMessageKind> Kinds = new Dictionary<string, ApproverMessageKind>(StringComparer.Ordinal)
    {
        ["attach"] = ApproverMessageKind.Attach,
        ["names"] = ApproverMessageKind.Names,
        ["credential"] = ApproverMessageKind.Credential,
        ["env-profile"] = ApproverMessageKind.EnvProfile,
        ["token-env"] = ApproverMessageKind.TokenEnv,
        ["run"] = ApproverMessageKind.Run,
        ["lock"] = ApproverMessageKind.Lock,
        ["withdraw"] = ApproverMessageKind.Withdraw,
        ["edit"] = ApproverMessageKind.Edit,
        ["browser-pair"] = ApproverMessageKind.BrowserPair,
        ["browser-check"] = ApproverMessageKind.BrowserCheck,
        ["browser-list"] = ApproverMessageKind.BrowserList,
        ["browser-lock"] = ApproverMessageKind.BrowserLock,
        ["rules-change"] = ApproverMessageKind.RulesChange,
        ["save"] = ApproverMessageKind.Save,
        ["find"] = ApproverMessageKind.Find,
        ["set"] = ApproverMessageKind.Set,
        ["item_change"] = ApproverMessageKind.ItemChange,
        ["browser-release"] = ApproverMessageKind.BrowserRelease,
        ["browser-show"] = ApproverMessageKind.BrowserShow,
        ["shell-load"] = ApproverMessageKind.ShellLoad,
        ["shell-alive"] = ApproverMessageKind.ShellAlive,
    };

    private readonly string _name;
    private readonly IApproverHandler _handler;
    private readonly ISet<ApproverMessageKind>? _serves;
    private readonly string _idPrefix;
    private readonly CancellationTokenSource _stopped = new();
    private NamedPipeServerStream? _waiting;
    private long _connections;
    private bool _disposed;

    /// <summary>Binds <paramref name="name"/> for every kind the handler answers.</summary>
    public ApproverListener(string name, IApproverHandler handler)
        : this(name, handler, null, "c")
    {
    }

    /// <summary>Binds <paramref name="name"/> for the kinds in <paramref name="serves"/> only, naming connections after <paramref name="idPrefix"/>.</summary>
    public ApproverListener(string name, IApproverHandler handler, ISet<ApproverMessageKind>? serves, string idPrefix)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(handler);
        _name = name;
        _handler = handler;
        _serves = serves;
        _idPrefix = idPrefix ?? string.Empty;
        // The first instance binds the endpoint now, so a client can connect before RunAsync runs.
        _waiting = Create();
    }

    /// <summary>Accepts and serves connections until <paramref name="cancellationToken"/> is cancelled or the listener is disposed.</summary>
    public async Task RunAsync(CancellationToken cancellationToken)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        using var running = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _stopped.Token);
        var token = running.Token;
        var serving = new List<Task>();
        try
        {
            while (!token.IsCancellationRequested)
            {
                var pipe = _waiting ??= Create();
                try
                {
                    await pipe.WaitForConnectionAsync(token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }

                _waiting = null;
                var id = _idPrefix + Interlocked.Increment(ref _connections).ToString(System.Globalization.CultureInfo.InvariantCulture);
                serving.RemoveAll(static task => task.IsCompleted);
                serving.Add(Task.Run(() => ServeAsync(pipe, id, token), CancellationToken.None));
            }
        }
        finally
        {
            await Task.WhenAll(serving).ConfigureAwait(false);
        }
    }

    private NamedPipeServerStream Create() =>
        new(_name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte,
            PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);

    /// <summary>Serves one connection until its end.</summary>
    private async Task ServeAsync(NamedPipeServerStream pipe, string id, CancellationToken stopping)
    {
        // The connection's end (or the listener's) cancels every request still pending on it; a
        // withdraw cancels the ones pending at that moment.
        using var gone = CancellationTokenSource.CreateLinkedTokenSource(stopping);
        var withdraw = new CancellationTokenSource();
        var pending = new List<Task>();
        using var framer = new MessageFramer(pipe, true);
        try
        {
            PipeCaller.Lineage = PeerLineage.PeerOf(pipe.SafePipeHandle) is { } pid
                ? PeerLineage.Of(pid, SystemProcessTree.Instance, QualeliaBinaries.ForThisProcess.Holds)
                : null;
            while (await framer.ReadAsync(gone.Token).ConfigureAwait(false) is { } frame)
            {
                if (ApproverProtocol.KindOf(frame) is not { } word || !Kinds.TryGetValue(word, out var kind)
                    || (_serves is not null && kind != ApproverMessageKind.Withdraw && !_serves.Contains(kind))
                    || !ApproverProtocol.TryDecodeRequest(frame, out var message) || message is null)
                {
                    break;
                }

                if (kind == ApproverMessageKind.Withdraw)
                {
                    await withdraw.CancelAsync().ConfigureAwait(false);
                    withdraw = new CancellationTokenSource();
                    continue;
                }

                var owner = withdraw.Token;
                pending.RemoveAll(static task => task.IsCompleted);
                pending.Add(AnswerAsync(framer, kind, message, id, owner, gone));
            }
        }
        catch (Exception exception) when (exception is IOException or OperationCanceledException or InvalidDataException or EndOfStreamException)
        {
            // The connection ended mid-frame or the listener stopped: its requests end with it.
        }
        finally
        {
            await gone.CancelAsync().ConfigureAwait(false);
            await Task.WhenAll(pending).ConfigureAwait(false);
            withdraw.Dispose();
            _handler.Disconnected(id);
        }
    }

    /// <summary>Answers one request and writes its reply; a handler that throws ends the connection.</summary>
    private async Task AnswerAsync(MessageFramer framer, ApproverMessageKind kind, object message, string id,
        CancellationToken owner, CancellationTokenSource gone)
    {
        using var either = CancellationTokenSource.CreateLinkedTokenSource(owner, gone.Token);
        Withdrawals.AddOwner(owner);
        Withdrawals.Add(gone.Token);
        try
        {
            object reply = await DispatchAsync(kind, message, id, either.Token).ConfigureAwait(false);
            // A reply made is written even if the listener stops meanwhile (a lock request stops it):
            // the connection stays open until its pending replies are out.
            await framer.WriteAsync(ApproverProtocol.Encode(reply), CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is IOException or OperationCanceledException or ObjectDisposedException)
        {
            // The client is gone; there is nobody to answer.
        }
        catch (Exception)
        {
            // A handler that cannot answer leaves nothing to send: the connection ends, and the
            // client reads that as no answer.
            await gone.CancelAsync().ConfigureAwait(false);
        }
    }

    private async ValueTask<object> DispatchAsync(ApproverMessageKind kind, object message, string id, CancellationToken token) => (kind, message) switch
    {
        (_, AttachRequest request) => await _handler.AttachAsync(request, id, token).ConfigureAwait(false),
        (_, NamesRequest request) => await _handler.ListAsync(request, id, token).ConfigureAwait(false),
        (_, CredentialRequest request) => await _handler.RequestAsync(request, id, token).ConfigureAwait(false),
        (_, EnvRequest request) => await _handler.ReleaseEnvAsync(request, id, token).ConfigureAwait(false),
        (_, TokenEnvRequest request) => await _handler.ReleaseTokenEnvAsync(request, id, token).ConfigureAwait(false),
        (_, RunRequest request) => await _handler.ReleaseRunAsync(request, id, token).ConfigureAwait(false),
        (_, LockRequest request) => await _handler.LockAsync(request, id, token).ConfigureAwait(false),
        (ApproverMessageKind.ShellAlive, ShellLoadRequest request) => await _handler.IsShellGrantAliveAsync(request, id, token).ConfigureAwait(false),
        (_, ShellLoadRequest request) => await _handler.LoadShellAsync(request, id, token).ConfigureAwait(false),
        (_, EditRequest request) => await _handler.EditAsync(request, id, token).ConfigureAwait(false),
        (_, RulesChangeRequest request) => await _handler.ChangeRulesAsync(request, id, token).ConfigureAwait(false),
        (_, SaveRequest request) => await _handler.SaveAsync(request, id, token).ConfigureAwait(false),
        (_, FindRequest request) => await _handler.FindAsync(request, id, token).ConfigureAwait(false),
        (_, SetRequest request) => await _handler.RequestSetAsync(request, id, token).ConfigureAwait(false),
        (_, ItemChangeRequest request) => await _handler.ChangeItemAsync(request, id, token).ConfigureAwait(false),
        (_, BrowserPairRequest request) => await _handler.PairBrowserAsync(request, id, token).ConfigureAwait(false),
        (_, BrowserCheckRequest request) => await _handler.CheckBrowserAsync(request, id, token).ConfigureAwait(false),
        (_, BrowserListRequest request) => await _handler.ListBrowserAsync(request, id, token).ConfigureAwait(false),
        (_, BrowserReleaseRequest request) => await _handler.ReleaseBrowserAsync(request, id, token).ConfigureAwait(false),
        (_, BrowserShowRequest request) => await _handler.ShowBrowserAsync(request, id, token).ConfigureAwait(false),
        (_, BrowserLockRequest request) => await _handler.LockBrowserAsync(request, id, token).ConfigureAwait(false),
        _ => throw new NotSupportedException($"{message.GetType().Name} has no handler"),
    };

    /// <summary>Stops accepting and ends the connections being served.</summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _stopped.Cancel();
        _waiting?.Dispose();
    }
}
