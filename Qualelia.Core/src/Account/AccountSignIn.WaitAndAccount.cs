/*
 * Waits for a started sign-in by polling the service until it reports signed in, expired or
 * failed, or until the caller cancels; on success it saves the account and clears the pending
 * record. Each wait registers a wake action under the sign-in id in the shared _waiting map. A
 * confirmation elsewhere in the process calls that action to cut the current pause short, and the
 * entry is removed by value when the wait ends. Temporary failures are retried, with pauses
 * bounded by the deadline and LongestWait. The other members read status, sign out or delete using
 * the stored token, and forget the local record only when the service agrees or no longer honours
 * the token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Qualelia.Core.Sharing;

namespace Qualelia.Core.Account;

/// <summary>Interactive sign-in; this half waits for a started sign-in to finish and manages the signed-in account.</summary>
public sealed partial class AccountSignIn
{
    /// <summary>Waits for a started sign-in to be confirmed, asking roughly every <see cref="PollInterval"/> and keeping the account if confirmed.</summary>
    public async Task<SignInOutcome> WaitAsync(LoginStarted login, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(login);

        var now = _clock.GetUtcNow();

        // Stops waiting at the sign-in's own expiry or the service's longest link lifetime, whichever comes first.
        var latest = now + AccountClient.LongestLink;
        // For example, a sign-in expiring 10 minutes from now, when that is before now plus
        // LongestLink, gives up 11 minutes from now. The deadline is only checked after a
        // temporary failure.
        var deadline = (login.ExpiresAt < latest ? login.ExpiresAt : latest) + _collectGrace;

        // pollNow cuts the current pause short so the next ask goes out at once. It is registered before the first ask
        // so a confirmation that arrives while that ask is in flight is not left for the next interval.
        CancellationTokenSource? delay = null;
        // delay is written on the polling side each pause, so it is read volatilely here to cancel
        // whichever pause is current.
        Action pollNow = () =>
        {
            try
            {
                Volatile.Read(in delay)?.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // The linked token was disposed between the read and the cancel; the pause it belonged to is already over.
            }
        };
        // The indexer replaces any earlier registration for the same id, so a later wait takes
        // over the wake-ups.
        _waiting[login.Id] = pollNow;

        try
        {
            // Each pause creates a new linked source and stores it in delay, which is what pollNow
            // cancels.
            return await PollUntilEndAsync(login, deadline, () => delay = CancellationTokenSource.CreateLinkedTokenSource(ct), ct).ConfigureAwait(false);
        }
        finally
        {
            // Removing by key and value leaves alone a newer wait that has replaced this
            // registration.
            _waiting.TryRemove(new KeyValuePair<string, Action>(login.Id, pollNow));
            // The last source was already disposed by its using block; disposing it again has no
            // effect.
            Volatile.Read(in delay)?.Dispose();
        }
    }

    private async Task<SignInOutcome> PollUntilEndAsync(LoginStarted login, DateTimeOffset giveUp, Func<CancellationTokenSource> nextDelay, CancellationToken ct)
    {
        while (true)
        {
            // Checked before every ask, so a cancellation during a cut-short pause ends the wait
            // without another request.
            if (ct.IsCancellationRequested)
            {
                return new SignInOutcome(SignInEnd.Cancelled, Account: null, string.Empty);
            }

            LoginPollAnswer answer;
            try
            {
                // Only a cancellation from the caller's token is treated as a stop; any other
                // OperationCanceledException propagates.
                answer = await _client.PollAsync(login, _clock.GetUtcNow(), ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                return new SignInOutcome(SignInEnd.Cancelled, Account: null, string.Empty);
            }

            switch (answer.State)
            {
                case LoginPoll.SignedIn:
                    {
                        try
                        {
                            // On SignedIn the answer is taken to carry the account. If saving
                            // fails, the pending record is kept, because the removal below is
                            // never reached.
                            _store.Save(answer.Account!);
                        }
                        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                        {
                            return new SignInOutcome(SignInEnd.Failed, Account: null, $"the sign-in could not be kept ({ex.Message})");
                        }

                        _pending.Remove(login.Id);
                        return new SignInOutcome(SignInEnd.SignedIn, answer.Account, string.Empty);
                    }

                case LoginPoll.Expired:
                    {
                        // The sign-in may already have been collected elsewhere on this pc, which clears its record; an
                        // account stored since that sign-in began counts as signed in.
                        if (_pending.Find(login.Id) is null &&
                            _store.Read() is { } held &&
                            held.IssuedAt > login.ExpiresAt - AccountClient.LongestLink)
                        {
                            return new SignInOutcome(SignInEnd.SignedIn, held, string.Empty);
                        }

                        _pending.Remove(login.Id);
                        return new SignInOutcome(SignInEnd.Expired, Account: null, string.Empty);
                    }

                case LoginPoll.Failed:
                    // A permanent failure clears the record and ends the wait; a temporary one
                    // breaks out of the switch and is retried.
                    if (!answer.Temporary)
                    {
                        _pending.Remove(login.Id);
                        return new SignInOutcome(SignInEnd.Failed, Account: null, AccountClient.Describe(answer.Failure));
                    }

                    break;
            }

            var retryIn = PollInterval;

            // A temporary failure is retried within the wait rather than surfaced. The pause honours the service's
            // retry-after when it is longer than the standing interval, but never runs past the wait's deadline or
            // beyond LongestWait.
            if (answer.State is LoginPoll.Failed)
            {
                // If a temporary failure arrives at or after the deadline, the wait ends as
                // Expired.
                var left = giveUp - _clock.GetUtcNow();
                if (left <= TimeSpan.Zero)
                {
                    return new SignInOutcome(SignInEnd.Expired, Account: null, string.Empty);
                }

                // For example, a retry-after of 30s gives 30s; 5 minutes with 3 minutes left gives
                // 2 minutes (LongestWait); 1s gives the 2s interval; and with 1s left the pause is
                // 1s.
                retryIn = Shortest(answer.RetryAfter is { } retryAfter && retryAfter > retryIn ? retryAfter : retryIn, left, LongestWait);
            }

            // The pause runs on its own linked token so a confirmation can cut it short and the next ask goes out at once;
            // only the caller's token ends the wait.
            using (var delaySource = nextDelay())
            {
                try
                {
                    // The delay runs on the injected clock, so it follows the same time source as
                    // the deadline.
                    await Task.Delay(retryIn, _clock, delaySource.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    return new SignInOutcome(SignInEnd.Cancelled, Account: null, string.Empty);
                }
                catch (OperationCanceledException)
                {
                    // The pause was cut short by a confirmation; poll now.
                }
            }
        }
    }

    /// <summary>
    /// Returns the smallest of the spans given; every caller passes at least one, since Min throws
    /// on an empty array.
    /// </summary>
    private static TimeSpan Shortest(params TimeSpan[] spans) => spans.Min();

    /// <summary>This pc's signed-in state, as the service knows it.</summary>
    public async Task<AccountStatus> StatusAsync(CancellationToken ct)
    {
        // With no stored account, nothing is asked of the service.
        if (_store.Read() is not { } account)
        {
            return new AccountStatus(Account: null, Details: null, string.Empty);
        }

        var (details, failure) = await _client.ReadAsync(account.Token, ct).ConfigureAwait(false);
        // The service no longer honours the token, so the local record is dropped and the status
        // shows no account.
        if (failure is ShareFailure.AccountRequired)
        {
            _store.Forget(account.Token);
            return new AccountStatus(Account: null, Details: null, AccountClient.Describe(failure));
        }

        // Any other failure keeps the account and reports the failure's description alongside it.
        return new AccountStatus(account, details, AccountClient.Describe(failure));
    }

    /// <summary>Signs this pc out, optionally ending every other signed-in session of the account.</summary>
    public async Task<AccountChange> SignOutAsync(bool everywhere, CancellationToken ct = default)
    {
        // Signing out with no stored account counts as done.
        if (_store.Read() is not { } account)
        {
            return new AccountChange(Ok: true, string.Empty);
        }

        var failure = await _client.SignOutAsync(account.Token, everywhere, ct).ConfigureAwait(false);
        // A default ShareFailure stands for no failure; any other value leaves the local record in
        // place.
        if (failure != default)
        {
            // Only forget locally once the service agrees the session is ending; forgetting then retrying would strand the account.
            return new AccountChange(Ok: false, $"{AccountClient.Describe(failure)}, so this computer is still signed in");
        }

        return Forgotten(account);
    }

    /// <summary>Deletes the account behind this pc's own sign-in, and this pc forgets it.</summary>
    public async Task<AccountChange> DeleteAsync(CancellationToken ct = default)
    {
        if (_store.Read() is not { } account)
        {
            return new AccountChange(Ok: false, "this computer is not signed in to a qualelia account");
        }

        var failure = await _client.DeleteAsync(account.Token, ct).ConfigureAwait(false);

        // A token the service no longer honours means there is nothing left to delete, only a signed-in state that has fallen out of step with it.
        if (failure is ShareFailure.AccountRequired)
        {
            // The local record is dropped even though the outcome is reported as not OK.
            _store.Forget(account.Token);
            return new AccountChange(Ok: false, "this computer's sign-in had ended, so nothing was deleted; sign in again to delete the account");
        }

        if (failure != default)
        {
            return new AccountChange(Ok: false, $"{AccountClient.Describe(failure)}, so the account was not deleted");
        }

        return Forgotten(account);
    }

    // Forgets a sign-in the service no longer needs. Forget declines a record that has since been replaced by another
    // sign-in, which counts as done; a file that still holds this account, or cannot be read, could not be removed.
    private AccountChange Forgotten(SignedInAccount account)
    {
        // If Forget declines and the file still exists, it is read again. A different token means
        // another sign-in replaced this one, which counts as done; an unreadable file or the same
        // token means removal failed. A missing file also counts as done.
        if (!_store.Forget(account.Token) && File.Exists(_store.Path))
        {
            if (_store.Read() is not { } current || current.Token == account.Token)
            {
                return new AccountChange(Ok: false, $"the service was told, but {_store.Path} could not be removed; delete it");
            }
        }

        return new AccountChange(Ok: true, string.Empty);
    }
}
