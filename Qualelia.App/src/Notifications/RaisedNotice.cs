/*
 * The caller gets a handle at once while the post runs in the background, and removal may come
 * before, during or after that post. A lock guards the posted handle and a removed flag. Whichever
 * of Remove and PostAsync finishes second takes the notice down, and presses that arrive after
 * removal are dropped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Qualelia.App.Notifications;

// A posted notice that can be withdrawn from any thread, also while it is still being posted
internal sealed class RaisedNotice
{
    readonly Action _pressed;
    readonly Lock _gate = new();

    IPostedNotice? _posted;
    bool _removed;

    RaisedNotice(Action pressed) => _pressed = pressed;

    internal static RaisedNotice Raise(ISystemNotifications notifications, SystemNotice notice, Action pressed)
    {
        var raised = new RaisedNotice(pressed);

        // Posting starts before Raise returns, and Accepted replaces its placeholder before the
        // caller can read it.
        raised.Accepted = raised.PostAsync(notifications, notice);

        return raised;
    }

    Task<bool> Accepted { get; set; } = Task.FromResult(false);

    // Whether the notice was accepted within the time; an answer that comes later counts as not accepted
    internal async Task<bool> AcceptedWithinAsync(TimeSpan time, TimeProvider clock)
    {
        try
        {
            // Accepted never faults, because PostAsync catches everything, so only the clock's
            // timeout needs catching.
            return await Accepted.WaitAsync(time, clock).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            return false;
        }
    }

    internal void Remove()
    {
        IPostedNotice? posted;

        using (_gate.EnterScope())
        {
            // The handle is taken out under the lock, so only one of this call and PostAsync ever
            // withdraws it, and the withdrawal runs outside the lock.
            _removed = true;
            posted = _posted;
            _posted = null;
        }

        TakeDown(posted);
    }

    async Task<bool> PostAsync(ISystemNotifications notifications, SystemNotice notice)
    {
        try
        {
            // The post runs on the thread pool, away from the caller's thread.
            var posted = await Task.Run(() => notifications.PostAsync(notice, Press)).ConfigureAwait(false);

            if (posted == null)
            {
                return false;
            }

            using (_gate.EnterScope())
            {
                if (!_removed)
                {
                    _posted = posted;

                    return true;
                }
            }

            // Withdrawn while it was being posted
            TakeDown(posted);

            // This returns true because the system accepted the notice, even though it has already
            // been withdrawn.
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    void Press() => UiThread.Post(() =>
    {
        using (_gate.EnterScope())
        {
            if (_removed)
            {
                return;
            }
        }

        _pressed();
    });

    static void TakeDown(IPostedNotice? posted)
    {
        try
        {
            posted?.Remove();
        }
        catch (Exception)
        {
        }
    }
}
