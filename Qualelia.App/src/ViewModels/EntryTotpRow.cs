/*
 * Keeps a one-time-code row's countdown current and lets the code be revealed or copied without
 * the row holding it. The constructor runs Tick once, so SecondsLeft is filled before the view
 * binds. It then starts a one-second timer whose callback hands Tick to the supplied post action.
 * Each Tick recomputes the step and the seconds left from the clock, and only a change of step
 * raises Changed, so listeners repaint once per period. Reveal and CopyAsync both ask the owning
 * EntryDetailViewModel for the code at the moment of use, and Dispose stops the timer.
 */
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.Core.Totp;

namespace Qualelia.App.ViewModels;

/// <summary>
/// The one-time-code row for an entry. It counts down once a second, whether or not the
/// reveal toggle holds the row open, so a closed eye still shows how long the copied code is
/// good for.
///
/// The timer's callback is posted to the UI thread. Like
/// <see cref="EntryDetailViewModel.ReadField"/>, the code is read when it is asked for and
/// handed to the clipboard in place: it is never stored in the row.
/// </summary>
internal sealed partial class EntryTotpRow : ObservableObject, IRevealSource, IDisposable
{
    /// <summary>How often the countdown redraws. TOTP times its steps in whole seconds.</summary>
    private static readonly TimeSpan _tick = TimeSpan.FromSeconds(1);

    private readonly EntryDetailViewModel _owner;
    private readonly TimeProvider _clock;
    private readonly TimeSpan _period;
    private readonly ITimer _timer;

    // The step the visible code belongs to, so the picture is redrawn when the code rolls
    // over and not once a second.
    private long _step;

    /// <summary>The code is six digits or eight; enough to lay the masked picture out.</summary>
    public int MaskedLength { get; }

    /// <summary>Whole seconds until the code rolls over.</summary>
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    [global::CommunityToolkit.Mvvm.ComponentModel.NotifyPropertyChangedForAttribute(nameof(Countdown))]
    internal partial int SecondsLeft { get; private set; }

    /// <summary>
    /// "{SecondsLeft}s", which is what the countdown reads in.
    /// </summary>
    internal string Countdown => FormattableString.Invariant($"{SecondsLeft}s");

    internal EntryTotpRow(
        EntryDetailViewModel owner,
        TimeProvider clock,
        Action<Action> post,
        int digits,
        TimeSpan period)
    {
        // Null arguments throw before any field is set or any timer is started.
        ArgumentNullException.ThrowIfNull(owner);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(post);

        _owner = owner;
        _clock = clock;
        _period = period;
        MaskedLength = digits;

        // Runs before the timer exists, so the countdown is right from the first frame. Changed
        // has no listener yet, so the first step is recorded without notifying anyone.
        Tick();

        // The clock raises this on a thread of its own, so it is only ever posted to the UI.
        _timer = clock.CreateTimer(
            _ => post(Tick),
            state: null,
            dueTime: _tick,
            period: _tick);
    }

    /// <summary>
    /// The code rolled over to the next one, so the painted picture is out of date. Never
    /// raised while the code stays the same.
    /// </summary>
    public event EventHandler? Changed;

    /// <inheritdoc />
    public string? Reveal() => _owner.ReadTotpCode();

    /// <inheritdoc />
    public void Conceal()
    {
        // Nothing to undo: the code is never held by the row, so there is nothing left
        // standing when the eye shuts.
    }

    private void Tick()
    {
        DateTimeOffset now = _clock.GetUtcNow();

        // Counted off the unix epoch every time, rather than from the moment the row was
        // shown, so a drifting timer never shifts the step.
        long step = (now - DateTimeOffset.UnixEpoch).Ticks / _period.Ticks;

        // Rounded up to whole seconds, so 19.2 seconds left reads as 20s.
        SecondsLeft = (int)Math.Ceiling(TotpSpec.Remaining(_period, now).TotalSeconds);

        // With a 30-second period, 95 seconds past the epoch gives step 3 until 120 seconds. Ticks
        // inside that step update the countdown and stop here.
        if (step == _step)
        {
            return;
        }

        _step = step;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Copies the current code. The paste is the point, so it always counts down like any
    /// other secret copy.
    /// </summary>
    [RelayCommand]
    private async Task CopyAsync()
    {
        // When the owner returns null, nothing reaches the clipboard.
        string? code = _owner.ReadTotpCode();
        if (code is not null)
        {
            await _owner.Clipboard.CopyAsync(code, "One-time code").ConfigureAwait(true);
        }
    }

    /// <inheritdoc />
    public void Dispose() => _timer.Dispose();
}
