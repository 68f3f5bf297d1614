/*
 * Keeps a named pipe answerable until it is disposed, calling answer once for each client that
 * connects. On Windows it keeps two server instances so a spare exists while another is being
 * waited on. A dedicated thread blocks on arrivals and queues them through a bounded channel, and
 * an async loop completes each connection, answers it and disposes the pipe. On other platforms a
 * single instance is reused, disconnected after each answer and recreated when waiting fails.
 * Dispose cancels the shared token and waits briefly for the accept task, and failures that end
 * the listener go to unreachable instead of being thrown.
 */
using System.IO.Pipes;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Threading.Channels;

namespace Qualelia.Core.Ownership;

/// <summary>
/// Accepts connections on one name for an attach's lifetime, with no ceiling on how many agents may be asking at once.
/// </summary>
/// <remarks>
/// <para>
/// On Windows one thread waits for connections and hands each one over a queue; the answers run on the thread pool,
/// so one slow answer does not hold up the next connection.
/// </para>
/// <para>
/// Elsewhere one instance is served, connection after connection, until waiting on it fails; a fresh instance
/// then takes its place.
/// </para>
/// </remarks>
internal sealed class KnockListener : IDisposable
{
    /// <summary>
    /// How long Dispose blocks on the accept task before giving up on it.
    /// </summary>
    private static readonly TimeSpan _stopGrace = TimeSpan.FromSeconds(2);

    private readonly Task _accepting;
    private readonly CancellationTokenSource _stop = new();

    // At most this many connections wait in the queue for their answer.
    private const int _unansweredBound = 1024;

    // `ERROR_NO_DATA` as an HRESULT: the client closed its end before the connection was observed.
    private const int _goneBeforeAccepted = unchecked((int)0x800700E8);

    /// <summary>Creates a listener and starts accepting.</summary>
    /// <param name="endpoint">The fixed name the agent knows.</param>
    /// <param name="answer">Called once per connection.</param>
    /// <param name="unreachable">
    /// Called with the reason instead of throwing, when the name cannot be served.
    /// </param>
    /// <param name="goneBeforeAccepted">
    /// Called when a connection closes between arriving and this listener observing it
    /// (<c>ERROR_NO_DATA</c>); <paramref name="answer"/> is not called for it.
    /// </param>
    internal KnockListener(string endpoint, Func<NamedPipeServerStream, CancellationToken, Task> answer, Action<string> unreachable, Action? goneBeforeAccepted = null)
    {
        // Synchronous on purpose: the first instances exist, or have been reported unreachable, before this returns.
        _accepting = OperatingSystem.IsWindows()
            ? AcceptOnWindows(endpoint, answer, unreachable, goneBeforeAccepted, _stop.Token)
            : AcceptAsync(endpoint, answer, unreachable, _stop.Token);
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // Only Dispose cancels _stop, so IsCancellationRequested doubles as the disposed flag.
        if (_stop.IsCancellationRequested)
        {
            // Already stopped; a second Dispose mustn't touch the source again.
            return;
        }

        _stop.Cancel();

        try
        {
            // Bounded: on Windows the wait for a connection may not notice the token at once, and a Dispose
            // that never returns is worse than a listener that ends on its own a little later.
            _ = _accepting.Wait(_stopGrace);
        }
        catch (AggregateException)
        {
            // The accept failed; it has already reported what it could.
        }

        // If the grace period ran out, _stop is left undisposed because the listening thread may
        // still be observing its token.
        if (_accepting.IsCompleted)
        {
            // Disposed only once the accept is definitely finished, so a source still in use is left to be
            // collected rather than disposed.
            _stop.Dispose();
        }
    }

    /// <summary>
    /// Every instance is restricted to the current user and opened for asynchronous I/O, with no
    /// instance limit.
    /// </summary>
    private static NamedPipeServerStream Create(string endpoint, int instances, PipeOptions options)
        => new(endpoint, PipeDirection.InOut, instances, PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous | options);

    private static async Task AcceptAsync(string endpoint, Func<NamedPipeServerStream, CancellationToken, Task> answer, Action<string> unreachable, CancellationToken stop)
    {
        try
        {
            // Always the one instance, served until waiting on it fails, then a fresh one.
            while (true)
            {
                // AnswerOnInstanceAsync returns only when waiting fails, so each pass of this loop
                // disposes the old instance and creates a new one. Cancellation, creation failures
                // and exceptions from answer other than IOException escape to the catches below.
                await AnswerOnInstanceAsync(endpoint, answer, stop).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
            // `Dispose`.
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or SocketException)
        {
            // A name gone foreign, or an accept failing for good: this listener is over.
            unreachable(ex.Message);
        }
    }

    // Serves one instance, connection after connection, until waiting on it fails.
    private static async Task AnswerOnInstanceAsync(string endpoint, Func<NamedPipeServerStream, CancellationToken, Task> answer, CancellationToken stop)
    {
        // No limit of one: connections the vault's listener still serves as it locks hold instances of this name, and
        // the name's socket goes with the last instance.
        await using NamedPipeServerStream pipe = Create(endpoint, NamedPipeServerStream.MaxAllowedServerInstances, PipeOptions.None);

        while (true)
        {
            try
            {
                // Cancellation is not caught here, so Dispose ends the whole accept loop instead
                // of starting a fresh instance.
                await pipe.WaitForConnectionAsync(stop).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or SocketException)
            {
                return;
            }

            try
            {
                await answer(pipe, stop).ConfigureAwait(false);
            }
            catch (IOException)
            {
                // The client left mid-answer; hang up and wait for the next one.
            }
            // Disconnecting after each answer lets the same instance wait for the next client.
            HangUp(pipe);
        }
    }

    [SupportedOSPlatform("windows")]
    private static Task AcceptOnWindows(string endpoint, Func<NamedPipeServerStream, CancellationToken, Task> answer, Action<string> unreachable, Action? goneBeforeAccepted, CancellationToken stop)
    {
        NamedPipeServerStream? first = null, second = null;
        try
        {
            // FirstPipeInstance makes creation fail if the name already has instances, so a name
            // held elsewhere is reported through unreachable rather than shared.
            first = CreateOnWindows(endpoint, PipeOptions.FirstPipeInstance);
            second = CreateOnWindows(endpoint, PipeOptions.None);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // second is assigned last, so only first can need disposing when creation fails.
            first?.Dispose();

            unreachable(ex.Message);
            return Task.CompletedTask;
        }

        // Waiting for a connection blocks its thread, so it gets a thread of its own; the answers run on the
        // thread pool.
        Channel<NamedPipeServerStream> arrivals = Channel.CreateBounded<NamedPipeServerStream>(new BoundedChannelOptions(_unansweredBound) { SingleReader = true, SingleWriter = true, });
        // Completes when KeepListening returns, which turns the end of the dedicated thread into
        // something Task.WhenAll can await.
        TaskCompletionSource listening = new();
        // IsBackground lets the process exit even while this thread is blocked waiting for a
        // client.
        new Thread(() =>
        {
            KeepListening(endpoint, first, second, arrivals.Writer, unreachable, stop);
            listening.SetResult();
        })
        { IsBackground = true, Name = "qualelia knock listener", }.Start();

        // The returned task completes only when both the listening thread and the answering loop
        // have finished, and this is the task Dispose waits on.
        return Task.WhenAll(listening.Task, AnswerArrivalsAsync(arrivals, answer, unreachable, goneBeforeAccepted, stop));
    }

    // Runs on its own thread: waits for each connection, hands it over, and makes the next instance.
    [SupportedOSPlatform("windows")]
    private static void KeepListening(string endpoint, NamedPipeServerStream first, NamedPipeServerStream second, ChannelWriter<NamedPipeServerStream> arrivals, Action<string> unreachable, CancellationToken stop)
    {
        NamedPipeServerStream waiting = first;
        NamedPipeServerStream? next = second;
        try
        {
            while (true)
            {
                PipeArrival.Wait(waiting, stop);
                ValueTask sending = arrivals.WriteAsync(waiting, stop);
                // Blocking here provides back-pressure: with 1024 arrivals unanswered, the bounded
                // channel makes the write wait, and new clients wait on the spare instance in the
                // meantime.
                sending.AsTask().GetAwaiter().GetResult();
                // The spare becomes the instance waited on and a new spare is created after it, so
                // the name keeps an unconnected instance throughout the handover.
                waiting = next;
                next = null;

                next = CreateOnWindows(endpoint, PipeOptions.None);
            }
        }
        catch (Exception ex) when (ex is OperationCanceledException or ChannelClosedException)
        {
            // `Dispose`.
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A name gone foreign, or the namespace full, while we waited: this listener is over.
            unreachable(ex.Message);
        }
        finally
        {
            // Completing the writer ends the reader's loop. The instance not yet handed over and
            // any spare are disposed here, and handed-over ones are disposed by the answering
            // loop.
            arrivals.TryComplete();
            waiting.Dispose();
            next?.Dispose();
        }
    }

    // Answers only what has already arrived; the waiting for connections lives on its own thread.
    private static async Task AnswerArrivalsAsync(Channel<NamedPipeServerStream> arrivals, Func<NamedPipeServerStream, CancellationToken, Task> answer, Action<string> unreachable, Action? goneBeforeAccepted, CancellationToken stop)
    {
        try
        {
            // Answers are awaited in queue order, and while one runs the listening thread keeps
            // queuing new clients.
            await foreach (NamedPipeServerStream pipe in arrivals.Reader.ReadAllAsync(stop).ConfigureAwait(false))
            {
                // Each dequeued pipe is disposed after its turn, whether or not its connection
                // completed.
                await using (pipe)
                {
                    if (!await ConnectedAsync(pipe, goneBeforeAccepted, stop).ConfigureAwait(false))
                    {
                        continue;
                    }

                    try
                    {
                        await answer(pipe, stop).ConfigureAwait(false);
                    }
                    catch (IOException)
                    {
                        // The client left mid-answer; move on to the next arrival.
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            // `Dispose`, or an arrival still live when the listener ended.
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A name gone foreign while anyone was connected to it.
            unreachable(ex.Message);
        }
        finally
        {
            // Pipes still queued were never answered: close the writer and dispose them.
            arrivals.Writer.TryComplete();
            // Draining after the writer is completed disposes pipes that were queued when
            // cancellation or an error ended the loop.
            while (arrivals.Reader.TryRead(out NamedPipeServerStream? pipe))
            {
                pipe.Dispose();
            }
        }
    }

    // -1: no limit on the number of instances.
    private static NamedPipeServerStream CreateOnWindows(string endpoint, PipeOptions options)
        => Create(endpoint, NamedPipeServerStream.MaxAllowedServerInstances, options);

    // Completes the connection a queued instance has already seen arrive; a client that left in between is no
    // connection.
    private static async Task<bool> ConnectedAsync(NamedPipeServerStream pipe, Action? goneBeforeAccepted, CancellationToken stop)
    {
        try
        {
            // Only the HResult in _goneBeforeAccepted is reported through goneBeforeAccepted;
            // every other IOException or access failure drops the pipe without being reported.
            await pipe.WaitForConnectionAsync(stop).ConfigureAwait(false);
            return true;
        }
        catch (IOException ex) when (ex.HResult == _goneBeforeAccepted)
        {
            // The client closed before the connection was observed.
            goneBeforeAccepted?.Invoke();
            return false;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Any other failure is a client gone; there is nothing to answer.
            return false;
        }
    }

    private static void HangUp(NamedPipeServerStream pipe)
    {
        try
        {
            pipe.Disconnect();
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException)
        {
            // The client already left; there is nothing to hang up.
        }
    }
}
