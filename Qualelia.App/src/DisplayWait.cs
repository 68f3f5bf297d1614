/*
 * Wraps the app's start function so it runs only once the display is awake. If the display is
 * asleep, it prints a notice and polls until the display wakes or a session-ending signal arrives;
 * in the second case it returns 0 without starting. A render-timer failure during start,
 * recognized by its message prefix, becomes a printed explanation and exit code 1. Other
 * exceptions pass through unchanged.
 */
using Qualelia.Core.Ownership;

namespace Qualelia.App;

/// <summary>
/// Start the toolkit's loop only once the display can draw, because opening it beneath a
/// sleeping display fails with no safe retry.
/// </summary>
internal sealed class DisplayWait
{
    private const string _renderTimerFailure = "Avalonia.Native was not able to start the RenderTimer";
    private readonly IMacSession _session;
    private readonly TextWriter _stderr;
    private readonly TimeSpan _poll;

    /// <param name="session">The session's display and its end.</param>
    /// <param name="stderr">Where it says, while it waits, rather than going quiet.</param>
    /// <param name="poll">How often the waiting display is asked.</param>
    internal DisplayWait(IMacSession session, TextWriter stderr, TimeSpan poll)
    {
        ArgumentNullException.ThrowIfNull(session);
        ArgumentNullException.ThrowIfNull(stderr);
        _session = session;
        _stderr = stderr;
        _poll = poll;
    }

    /// <summary>Wrap the toolkit's start so it cannot begin beneath a sleeping display, and owns its stopping failure too.</summary>
    /// <param name="start">What runs once the app may own the loop; its exit code is returned as is.</param>
    internal Func<AppClaim, int> Before(Func<AppClaim, int> start)
    {
        ArgumentNullException.ThrowIfNull(start);
        return claim =>
        {
            // An awake display starts at once, with no message and no polling.
            if (!_session.DisplayIsAwake && !WaitForDisplay())
            {
                return 0;
            }
            try
            {
                return start(claim);
            }
            catch (InvalidOperationException error) when (error.Message.StartsWith(_renderTimerFailure, StringComparison.Ordinal))
            {
                // Exit code 1 marks this start failure, while 0 is returned when the session ended
                // during the wait.
                _stderr.WriteLine("qualelia could not start because this Mac's display went to sleep as it started; open it again.");
                return 1;
            }
        };
    }

    /// <summary>Return true once the display can draw, or false when the session ends while waiting.</summary>
    private bool WaitForDisplay()
    {
        _stderr.WriteLine("qualelia will start once this Mac's display wakes.");
        TaskCompletionSource ended = new();
        // The ending registration lasts only for the wait and is removed before start runs.
        using (_session.OnEnding(() => ended.TrySetResult()))
        {
            // Wait returns true once the session has ended, which leaves the loop and returns
            // false; each timeout re-checks the display, so with a two-second poll it is asked
            // every two seconds.
            while (!ended.Task.Wait(_poll))
            {
                if (_session.DisplayIsAwake)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
