/*
 * Implements IMacSession for macOS. DisplayIsAwake probes the display by creating a CoreVideo link
 * to the active displays and releasing it at once. OnEnding registers SIGTERM, SIGINT and SIGHUP
 * handlers that cancel the runtime's default termination and call the given action until the
 * returned object is disposed.
 */
using System.Runtime.InteropServices;

namespace Qualelia.App;

/// <summary>
/// The real macOS session: whether CoreVideo can link to an active display, and the
/// POSIX signals that end the process.
/// </summary>
internal sealed class MacSession : IMacSession
{
    private const string _coreVideo = "/System/Library/Frameworks/CoreVideo.framework/CoreVideo";

    /// <summary>Create an active-display link, zero on success, which <see cref="ReleaseLink"/> frees.</summary>
    [DllImport(_coreVideo, EntryPoint = "CVDisplayLinkCreateWithActiveCGDisplays")]
    private static extern int CreateLinkForActiveDisplays(out nint link);

    [DllImport(_coreVideo, EntryPoint = "CVDisplayLinkRelease")]
    private static extern void ReleaseLink(nint link);

    /// <inheritdoc />
    public bool DisplayIsAwake
    {
        get
        {
            nint link;
            // A nonzero result means no link was created, so only a successful link is released;
            // the link serves purely as a probe and is never used.
            bool awake = CreateLinkForActiveDisplays(out link) == 0;
            if (awake)
            {
                ReleaseLink(link);
            }
            return awake;
        }
    }

    /// <inheritdoc />
    public IDisposable OnEnding(Action ending) => new EndingSignals(ending);

    /// <summary>SIGTERM, SIGINT, and SIGHUP.</summary>
    private sealed class EndingSignals : IDisposable
    {
        private readonly PosixSignalRegistration[] _registrations;

        internal EndingSignals(Action ending) => _registrations = Array.ConvertAll(
            new[] { PosixSignal.SIGTERM, PosixSignal.SIGINT, PosixSignal.SIGHUP },
            signal => PosixSignalRegistration.Create(signal, context =>
            {
                // Cancel the runtime's default ending; the caller decides what follows.
                context.Cancel = true;
                // The action runs on every signal received, so it may run more than once;
                // DisplayWait's TrySetResult tolerates repeats.
                ending();
            }));

        public void Dispose()
        {
            foreach (PosixSignalRegistration registration in _registrations)
            {
                // Disposing each registration removes its handler, so that signal is handled by
                // the runtime again.
                registration.Dispose();
            }
        }
    }
}
