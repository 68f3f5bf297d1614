/*
 * Serialises approval dialogs. The first TakeAsync while the slot is free claims it at once, and
 * later named askers queue in arrival order, up to a per-asker cap of three by default. Each
 * Release hands the slot directly to the oldest waiter still waiting, or frees it when none are
 * left. The slot flag and the queue share one lock, and every successful TakeAsync must be paired
 * with exactly one Release.
 */
namespace Qualelia.Core.Approval;

/// <summary>
/// Who answers an approval prompt next, with a bounded queue behind it.
/// </summary>
/// <remarks>
/// <para>
/// Prompts serialise, because one dialog at a time is the whole model — and an asker may keep
/// asking while something is on screen. This hands the turn over explicitly, in order and exactly
/// once, and bounds how many turns each asker may queue.
/// </para>
/// <para>
/// An unnamed asker does not queue.
/// </para>
/// </remarks>
public sealed class PromptTurns
{
    private readonly int _perAsker;
    /// <summary>
    /// True while some asker holds the dialog. It stays true across a hand-off, so a newcomer
    /// cannot jump the queue.
    /// </summary>
    private bool _taken;

    // Guards the dialog slot and the queue together: a hand-off must never slip between them.
    private readonly object _lock = new();
    private readonly LinkedList<Waiter> _waiting = new();

    public PromptTurns() : this(ApprovalLimits.MaximumWaiting)
    {
    }

    internal PromptTurns(int perAsker) => _perAsker = perAsker;

    internal int Waiting { get { lock (_lock) return _waiting.Count; } }

    /// <summary>
    /// Waits its turn. False when the dialog is taken and the asker is unnamed or already has its
    /// share queued. Cancelled when the asker goes away, so no dialog ever opens for a caller that
    /// is no longer there.
    /// </summary>
    internal async ValueTask<bool> TakeAsync(string? asker, CancellationToken cancellationToken)
    {
        LinkedListNode<Waiter> node;
        lock (_lock)
        {
            if (!_taken)
            {
                _taken = true;
                return true;
            }

            // The cap counts only this asker's queued waiters, not the one on screen: with the
            // default of 3, a fourth queued request from the same asker gets false.
            if (asker is null || _waiting.Count(waiter => string.Equals(waiter.Asker, asker, StringComparison.Ordinal)) >= _perAsker)
            {
                return false;
            }

            // RunContinuationsAsynchronously keeps the waiter's continuation from running inline
            // inside Release while Release still holds the lock.
            node = _waiting.AddLast(new Waiter(asker, new(TaskCreationOptions.RunContinuationsAsynchronously)));
        }

        // Cancellation completes the same task Release would, so whichever comes first wins and
        // the other's TrySet call fails.
        using var registration = cancellationToken.Register(
            () => node.Value.Turn.TrySetCanceled(cancellationToken));
        try
        {
            await node.Value.Turn.Task.ConfigureAwait(false);
            return true;
        }
        catch (OperationCanceledException)
        {
            lock (_lock)
            {
                // The List property is null once Release has already dequeued the node, and
                // removing it a second time would throw.
                if (node.List is not null)
                {
                    _waiting.Remove(node);
                }
            }

            throw;
        }
    }

    /// <summary>The dialog is answered: pass it to the next asker who has not since walked away.</summary>
    internal void Release()
    {
        lock (_lock)
        {
            while (_waiting.First is { } node)
            {
                _waiting.RemoveFirst();
                // TrySetResult fails only for a waiter that has already cancelled; that waiter is
                // dropped, the next one is tried, and the slot stays taken.
                if (node.Value.Turn.TrySetResult())
                {
                    return;
                }
                // else: that asker cancelled between the Take above and here
            }

            // Reached only when no live waiter remains to take the turn.
            _taken = false;
        }
    }

    private sealed record Waiter(string Asker, TaskCompletionSource Turn);
}
