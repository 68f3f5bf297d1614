/*
 * The client half of the approver pipe: connects to the pipe a vault's holder listens on, sends
 * one request frame and waits for its reply on the same connection. A withdraw tells the holder
 * the pending request is given up. Connecting returns null while nothing listens.
 */
using System.IO.Pipes;

namespace Qualelia.Core.Ipc;

/// <summary>One connection to the process holding a vault.</summary>
public sealed class ApproverClient : IAsyncDisposable
{
    private readonly NamedPipeClientStream _pipe;
    private readonly MessageFramer _framer;

    private ApproverClient(NamedPipeClientStream pipe)
    {
        _pipe = pipe;
        _framer = new MessageFramer(pipe, false);
    }

    /// <summary>A connected pipe to <paramref name="pipeName"/>, or null when nothing listens there within <paramref name="timeout"/>.</summary>
    public static async Task<NamedPipeClientStream?> ConnectPipeAsync(string pipeName, TimeSpan timeout, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(pipeName);
        var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
        try
        {
            await pipe.ConnectAsync(timeout, cancellationToken).ConfigureAwait(false);
            return pipe;
        }
        catch (Exception exception) when (exception is TimeoutException or IOException or UnauthorizedAccessException or OperationCanceledException)
        {
            await pipe.DisposeAsync().ConfigureAwait(false);
            return null;
        }
    }

    /// <summary>A client connected to <paramref name="pipeName"/>, or null when nothing listens there.</summary>
    public static async Task<ApproverClient?> TryConnectAsync(string pipeName, TimeSpan timeout, CancellationToken cancellationToken)
    {
        var pipe = await ConnectPipeAsync(pipeName, timeout, cancellationToken).ConfigureAwait(false);
        return pipe is null ? null : new ApproverClient(pipe);
    }

    /// <summary>Attaches, and returns the session the holder grants or its refusal; null when the holder answered nothing readable.</summary>
    public async Task<AttachReply?> AttachAsync(AttachRequest request, CancellationToken cancellationToken) =>
        ApproverProtocol.Decoded(await ExchangeAsync(request, cancellationToken).ConfigureAwait(false), ApproverProtocol.TryDecode);

    public async Task<CredentialReply?> RequestAsync(CredentialRequest request, CancellationToken cancellationToken) =>
        ApproverProtocol.Decoded(await ExchangeAsync(request, cancellationToken).ConfigureAwait(false), ApproverProtocol.TryDecode);

    /// <summary>Sends <paramref name="request"/> and returns the reply frame as it came, or null when the holder closed the connection.</summary>
    /// <remarks>A cancellation withdraws the request before it is passed on.</remarks>
    public Task<byte[]?> ExchangeAsync(object request, CancellationToken cancellationToken) =>
        ExchangeAsync(ApproverProtocol.Encode(request), cancellationToken);

    /// <summary>Sends <paramref name="frame"/>, already encoded, and returns the reply frame.</summary>
    public async Task<byte[]?> ExchangeAsync(byte[] frame, CancellationToken cancellationToken)
    {
        try
        {
            await _framer.WriteAsync(frame, cancellationToken).ConfigureAwait(false);
        }
        catch (IOException)
        {
            // The holder hung up before the request reached it, as a locked vault's pipe does.
            return null;
        }

        try
        {
            return await _framer.ReadAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            await WithdrawAsync().ConfigureAwait(false);
            throw;
        }
        catch (IOException)
        {
            // The holder hung up with the request unread.
            return null;
        }
    }

    /// <summary>Tells the holder that the pending request is given up.</summary>
    public async Task WithdrawAsync()
    {
        try
        {
            await _framer.WriteAsync(ApproverProtocol.Encode(WithdrawRequest.Instance), CancellationToken.None).ConfigureAwait(false);
        }
        catch (IOException)
        {
            // The holder has gone already; nothing is pending there.
        }
    }

    public async ValueTask DisposeAsync()
    {
        _framer.Dispose();
        await _pipe.DisposeAsync().ConfigureAwait(false);
    }
}
