/*
 * Keeps at most one visible toast in Shown. Show replaces the current toast, or restarts it when
 * the same message, tone and offer come again. While IsHeld is true nothing new is shown, and only
 * the latest request is kept until the hold is lifted. Each toast gets Remove as its callback, so
 * closing, acting and expiry all dispose its timer and take it out of Shown.
 */
using System.Collections.ObjectModel;

namespace Qualelia.App.ViewModels;

/// <summary>The toast shown now, leaving on its own; while held, the latest one waits.</summary>
internal sealed class ToastStack : IDisposable
{
    private static readonly TimeSpan _shortest = TimeSpan.FromSeconds(4);
    private static readonly TimeSpan _perCharacter = TimeSpan.FromMilliseconds(60);
    private readonly TimeProvider _clock;
    private readonly Action<Action> _post;
    private (string Message, ToastTone Tone, ToastAction? Offer)? _waiting;
    private bool _isHeld;

    public ToastStack(TimeProvider clock, Action<Action> post)
    {
        _clock = clock;
        _post = post;
        Shown = new ObservableCollection<Toast>();
    }

    internal ObservableCollection<Toast> Shown { get; }

    /// <summary>A dwell of at least four seconds, longer for longer messages.</summary>
    internal static TimeSpan DurationOf(string message)
    {
        // For example 50 characters give 3 seconds, which is raised to the 4-second floor, while
        // 100 characters give 6 seconds.
        return TimeSpan.FromTicks(Math.Max(_shortest.Ticks, _perCharacter.Ticks * message.Length));
    }

    internal bool IsHeld
    {
        get { return _isHeld; }
        set
        {
            _isHeld = value;
            if (!value && _waiting is { } waiting)
            {
                _waiting = null;
                Show(waiting.Message, waiting.Tone, waiting.Offer);
            }
        }
    }

    internal void Show(string message, ToastTone tone, ToastAction? offer = null)
    {
        if (_isHeld)
        {
            _waiting = (message, tone, offer);
            return;
        }
        // Offers are compared with the record's equality, so an equal label and an equal Run
        // delegate count as the same offer.
        Toast? again = Shown.FirstOrDefault(toast => toast.Message == message && toast.Tone == tone && toast.Offer == offer);
        if (again is not null)
        {
            again.Restart();
            return;
        }
        // A new toast replaces whatever is shown.
        foreach (Toast replaced in Shown.ToList())
        {
            Remove(replaced);
        }
        Shown.Add(new Toast(message, tone, _clock, _post, Remove, offer));
    }

    public void Dispose()
    {
        foreach (Toast toast in Shown.ToList())
        {
            Remove(toast);
        }
    }

    private void Remove(Toast toast)
    {
        toast.Dispose();
        Shown.Remove(toast);
    }
}
