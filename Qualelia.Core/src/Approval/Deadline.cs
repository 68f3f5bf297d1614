/*
 * A point in time a span after its start, measured on the monotonic timestamp of a TimeProvider,
 * so that wall-clock changes neither shorten nor lengthen a prompt window or a cooldown.
 */
namespace Qualelia.Core.Approval;

/// <summary>A window that starts now and lapses after a fixed span.</summary>
public sealed class Deadline
{
    private readonly long _started;
    private readonly TimeSpan _span;

    private Deadline(long started, TimeSpan span)
    {
        _started = started;
        _span = span;
    }

    public static Deadline Starting(TimeProvider clock, TimeSpan span) =>
        new(clock.GetTimestamp(), span);

    /// <summary>The time left, never below zero.</summary>
    public TimeSpan Remaining(TimeProvider clock)
    {
        TimeSpan left = _span - clock.GetElapsedTime(_started);
        return left > TimeSpan.Zero ? left : TimeSpan.Zero;
    }

    public bool HasExpired(TimeProvider clock) => Remaining(clock) == TimeSpan.Zero;

    public bool StillInForce(TimeProvider clock) => !HasExpired(clock);

    /// <summary>How long the deadline still stands; zero once it has lapsed.</summary>
    public TimeSpan Standing(TimeProvider clock) => Remaining(clock);
}
