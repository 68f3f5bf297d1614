/*
 * Records that describe one vault save: SaveTiming holds whole-save durations and lists an
 * AttemptTiming for each try.
 */
namespace Qualelia.Core.Internal;

/// <summary>
/// Timings of one save, with the timings of each of its attempts.
/// </summary>
internal readonly record struct SaveTiming(
    long Operation,
    int Thread,
    bool Succeeded,
    TimeSpan? Check,
    TimeSpan Redirect,
    TimeSpan? Produce,
    IReadOnlyList<AttemptTiming> Attempts,
    TimeSpan? Stamp,
    TimeSpan Total);

/// <summary>
/// Per-try durations; every field except HeldBy is a nullable TimeSpan.
/// </summary>
internal readonly record struct AttemptTiming(
    TimeSpan? Gate,
    long HeldBy,
    TimeSpan? Held,
    TimeSpan? Reread,
    TimeSpan? Work,
    TimeSpan? Wait);
