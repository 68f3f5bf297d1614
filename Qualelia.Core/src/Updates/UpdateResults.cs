/*
 * What the updater answers: a check (whether the feed was read, and the newer version it offers),
 * an install (ready to launch the staged copy, or refused and why), and the progress an install
 * reports on its way (the stage, and the fraction done where it is known).
 */
namespace Qualelia.Core.Updates;

/// <summary>The answer to a check: <paramref name="Answered"/> when the feed was read, <paramref name="Offer"/> when it offers a newer version.</summary>
public sealed record UpdateCheck(bool Answered, UpdateFeed? Offer);

/// <summary>How far an install has got; <paramref name="Fraction"/> from 0 to 1 while downloading, otherwise null.</summary>
public readonly record struct UpdateProgress(UpdateStage Stage, double? Fraction);

/// <summary>A staged release ready to take this copy's place, or the reason it was refused.</summary>
public sealed class UpdateInstall
{
    private readonly Action<int>? _launch;

    private UpdateInstall(Action<int>? launch, UpdateRefusal? refusal)
    {
        _launch = launch;
        Refusal = refusal;
    }

    /// <summary>Why the release was refused; null when it is ready.</summary>
    public UpdateRefusal? Refusal { get; }

    public bool IsReady => Refusal is null;

    /// <summary>A release in place, started by <paramref name="launch"/> with the id of the process it waits for.</summary>
    public static UpdateInstall Ready(Action<int> launch) => new(launch ?? throw new ArgumentNullException(nameof(launch)), null);

    public static UpdateInstall Refused(UpdateRefusal refusal) => new(null, refusal);

    /// <summary>Starts what finishes the install once the process <paramref name="processId"/> has ended; nothing for a refusal.</summary>
    public void Launch(int processId) => _launch?.Invoke(processId);
}
