/*
 * Shows one notification that removes itself through the remove callback when a one-shot timer
 * from the TimeProvider runs out. The timer callback goes through post, so Expire runs wherever
 * post delivers it. Hold stops that countdown and Release starts it again.
 */
using CommunityToolkit.Mvvm.Input;

namespace Qualelia.App.ViewModels;

/// <summary>One line in the toast stack, holding its own time until it dismisses itself.</summary>
internal sealed class Toast : IDisposable
{
    private readonly TimeProvider _clock;
    private readonly Action<Action> _post;
    private readonly Action<Toast> _remove;
    private ITimer? _timer;
    private bool _held;

    internal Toast(string message, ToastTone tone, TimeProvider clock, Action<Action> post,
        Action<Toast> remove, ToastAction? offer = null)
    {
        Message = message;
        Tone = tone;
        Offer = offer;
        _clock = clock;
        _post = post;
        _remove = remove;
        CloseCommand = new RelayCommand(() => _remove(this));
        ActCommand = new RelayCommand(Act, () => Offer is not null);
        Restart();
    }

    internal string Message { get; }
    internal ToastTone Tone { get; }
    internal ToastAction? Offer { get; }
    internal bool HasOffer { get { return Offer is not null; } }
    internal RelayCommand ActCommand { get; }
    internal bool IsSuccess { get { return Tone == ToastTone.Success; } }
    internal bool IsInformation { get { return Tone == ToastTone.Information; } }
    internal bool IsWarning { get { return Tone == ToastTone.Warning; } }
    internal RelayCommand CloseCommand { get; }

    internal void Hold()
    {
        _held = true;
        _timer?.Dispose();
    }

    internal void Release()
    {
        _held = false;
        // Release starts a full new dwell rather than resuming the time that was left.
        Restart();
    }

    internal void Restart()
    {
        // The old timer is disposed first, so each toast has at most one live countdown.
        _timer?.Dispose();
        if (_held)
        {
            return;
        }
        _timer = _clock.CreateTimer(_ => _post(Expire), null, ToastStack.DurationOf(Message), Timeout.InfiniteTimeSpan);
    }

    public void Dispose()
    {
        _timer?.Dispose();
    }

    private void Act()
    {
        _remove(this);
        Offer?.Run();
    }

    private void Expire()
    {
        // Checked again because a hold can arrive after the timer fired but before the posted
        // Expire runs.
        if (!_held)
        {
            _remove(this);
        }
    }
}
