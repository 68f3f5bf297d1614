using System.IO.Pipes;

namespace Qualelia.Core.Ownership;

/// <summary>Waits for a client to arrive on a pipe instance, giving up when <paramref name="cancellationToken"/> is cancelled.</summary>
internal static class PipeArrival
{
    internal static void Wait(NamedPipeServerStream pipe, CancellationToken cancellationToken) =>
        pipe.WaitForConnectionAsync(cancellationToken).GetAwaiter().GetResult();
}
