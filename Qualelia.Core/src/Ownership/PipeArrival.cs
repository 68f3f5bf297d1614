/*
 * Waits on the calling thread until a client arrives at one Windows pipe instance, or the stop
 * token is cancelled. It asks the system to connect the instance (overlapped, since the instance is
 * asynchronous) and waits on that request's event and the token together; on stop it cancels the
 * request. The connection is left for the pipe's own WaitForConnectionAsync to complete, which
 * takes a client that already arrived as connected.
 */
using System.ComponentModel;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;

namespace Qualelia.Core.Ownership;

/// <summary>The moment a client arrives at a pipe instance, seen from a thread that may block.</summary>
[SupportedOSPlatform("windows")]
internal static unsafe partial class PipeArrival
{
    private const int _pending = 997;
    private const int _connected = 535;
    private const int _noData = 232;

    /// <summary>Blocks until a client arrives at <paramref name="pipe"/>.</summary>
    /// <exception cref="OperationCanceledException"><paramref name="stop"/> was cancelled first.</exception>
    /// <exception cref="IOException">The instance cannot be waited on.</exception>
    internal static void Wait(NamedPipeServerStream pipe, CancellationToken stop)
    {
        stop.ThrowIfCancellationRequested();
        using var arrived = new ManualResetEvent(false);
        // The low bit set on the event keeps the completion off the thread pool's port, which the
        // asynchronous instance is bound to: nothing there expects this request.
        var overlapped = new NativeOverlapped { EventHandle = arrived.SafeWaitHandle.DangerousGetHandle() | 1 };
        var handle = pipe.SafePipeHandle.DangerousGetHandle();
        if (ConnectNamedPipe(handle, &overlapped))
            return;
        switch (Marshal.GetLastPInvokeError())
        {
            case _connected or _noData:
                return;
            case _pending:
                if (WaitHandle.WaitAny([arrived, stop.WaitHandle]) == 0)
                    return;
                CancelIoEx(handle, &overlapped);
                // The request must end before the overlapped block on this stack goes away.
                arrived.WaitOne();
                throw new OperationCanceledException(stop);
            case var error:
                throw new IOException(new Win32Exception(error).Message, error);
        }
    }

    [LibraryImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool ConnectNamedPipe(nint pipe, NativeOverlapped* overlapped);

    [LibraryImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool CancelIoEx(nint file, NativeOverlapped* overlapped);
}
