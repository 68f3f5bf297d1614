/*
 * Decides whether an agent's request earns a system notice: none while the window is in front, and
 * at most one per Spacing, timed by the injected clock.
 */
using System;

namespace Qualelia.App.Notifications;

// The OS notification an agent's request earns, and the bound on how often
internal sealed class RequestNotices
{
    internal static readonly TimeSpan Spacing = TimeSpan.FromSeconds(30);

    readonly ISystemNotifications _notifications;
    readonly TimeProvider _clock;
    readonly Func<bool> _inFront;

    long? _lastPosted;

    public RequestNotices(ISystemNotifications notifications, TimeProvider clock, Func<bool> inFront)
    {
        _notifications = notifications;
        _clock = clock;
        _inFront = inFront;
    }

    // True when a notice should be posted for the request just added, and it counts the notice. A request
    // the window is already showing is answered inside it, and one still inside the spacing is not repeated.
    internal bool Earned()
    {
        if (_inFront())
        {
            return false;
        }

        // For example, after a notice at 0s, a request at 10s is refused and the stamp stays at
        // 0s; one at 31s passes and resets the stamp. The first call always passes.
        if (_lastPosted is { } last && _clock.GetElapsedTime(last) < Spacing)
        {
            return false;
        }

        _lastPosted = _clock.GetTimestamp();

        return true;
    }

    internal RaisedNotice Raise(Action pressed) =>
        RaisedNotice.Raise(_notifications, SystemNotice.RequestWaiting, pressed);
}
