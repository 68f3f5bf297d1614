/*
 * Starts a sign-in for a trimmed email address, records it as pending, and confirms it either by
 * the emailed link's id and secret or by a typed code. Both confirmations go through one shared
 * step, which turns expiry, a wrong code or a failure into an outcome. When the service confirms,
 * that step wakes a wait already running for the same id through the static _waiting map, which is
 * shared by every instance in the process. If no such wait is running, it runs the wait itself and
 * translates the result.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Qualelia.Core.Sharing;

namespace Qualelia.Core.Account;

/// <summary>This pc's sign-in as the service sees it.</summary>
public sealed record AccountStatus(SignedInAccount? Account, AccountDetails? Details, string Message);

/// <summary>Whether the service agreed to forget this pc's sign-in.</summary>
public sealed record AccountChange(bool Ok, string Message);

/// <summary>Interactive sign-in.</summary>
public sealed partial class AccountSignIn
{
    /// <summary>How often the service is asked while waiting for an answer that has not come.</summary>
    public static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);

    /// <summary>The longest a single pause between asks may last, however long the service asks this pc to hold off.</summary>
    public static readonly TimeSpan LongestWait = TimeSpan.FromMinutes(2);

    /// <summary>The code a sign-in is confirmed with.</summary>
    public const int CodeLength = 6;

    /// <summary>What a typed code must look like.</summary>
    public static readonly string CodeRule = FormattableString.Invariant($"type the {CodeLength} digits the sign-in page shows");

    /// <summary>Some extra for the service confirming near the deadline, and for work this pc still has to do with it.</summary>
    private static readonly TimeSpan _collectGrace = TimeSpan.FromMinutes(1);

    /// <summary>
    /// The running <see cref="WaitAsync"/> per open sign-in, by id, so a confirmation can wake it to ask the service at once.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Action> _waiting = new(StringComparer.Ordinal);

    private readonly AccountClient _client;
    private readonly AccountStore _store;
    private readonly TimeProvider _clock;
    private readonly PendingSignIns _pending;

    public AccountSignIn(AccountClient client, AccountStore store, TimeProvider clock)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        // Pending sign-ins are kept in the directory that holds the account file, so every
        // instance using the same store sees the same open sign-ins.
        _pending = new PendingSignIns(Path.GetDirectoryName(store.Path), clock);
    }

    /// <summary>The signed-in account, or null if this pc is not signed in.</summary>
    public SignedInAccount? Current => _store.Read();

    /// <summary>Asks the service to start a sign-in; the answer carries the code and how to confirm it.</summary>
    public async Task<(LoginStarted? Login, string Message)> StartAsync(string email, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(email);
        // Spaces around the address are trimmed before the check, and the trimmed address is what
        // goes to the service.
        var typed = email.Trim();
        if (!AccountStore.IsEmail(typed))
        {
            return (null, "give the email address to sign in with, such as sam@example.com");
        }

        var (login, failure, message) = await _client.LoginAsync(typed, _clock.GetUtcNow(), ct).ConfigureAwait(false);
        // Only a sign-in the service actually started is recorded. That record is what lets a
        // later link confirmation through; on failure only the message goes back.
        if (login is not null)
        {
            _pending.Add(login);
        }

        return (login, message);
    }

    /// <summary>
    /// Confirms the sign-in the service heard from this same pc; the outcome's <see cref="SignInLinkEnd.Confirmed"/> means
    /// the service did it, with this pc's own watcher collecting the account.
    /// </summary>
    public async Task<SignInLinkOutcome> ConfirmLinkAsync(string id, string secret, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(id);
        ArgumentNullException.ThrowIfNull(secret);
        // A link is only sent on to the service for a sign-in this pc started and has not yet
        // finished, expired or abandoned.
        if (_pending.Find(id) is not { } login)
        {
            // Clicked twice, or the record was cleared, or the watcher collected it already; there is nothing to run here.
            return new SignInLinkOutcome(SignInLinkEnd.NotAskedHere, Account: null, string.Empty);
        }

        var (answer, failure) = await _client.ConfirmLinkAsync(id, secret, ct).ConfigureAwait(false);
        // The link path has no try count, so a WrongCode answer here ends up with no "tries left"
        // suffix.
        return await AfterConfirmAsync(login, answer, failure, attemptsLeft: null, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Confirms this pc's own sign-in with the code the sign-in page shows.
    /// </summary>
    public async Task<SignInLinkOutcome> ConfirmCodeAsync(LoginStarted login, string code, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(login);
        ArgumentNullException.ThrowIfNull(code);
        // A badly formed code is rejected here with CodeRule as the message, without calling the
        // service.
        var typed = TypedCode(code);
        if (typed is null)
        {
            return new SignInLinkOutcome(SignInLinkEnd.WrongCode, Account: null, CodeRule);
        }

        var (answer, failure, attemptsLeft) = await _client.ConfirmCodeAsync(login, typed, ct).ConfigureAwait(false);
        return await AfterConfirmAsync(login, answer, failure, attemptsLeft, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// The six digits a person typed, with the space or dash they might have put between the two halves taken out, or null
    /// if what was typed is not six digits at all; only ascii digits count, not digits of other scripts.
    /// </summary>
    internal static string? TypedCode(string code)
    {
        // Every space and dash is dropped, not only one between the halves. So "123 456" and
        // "12-34-56" both give "123456", while "12a456" and "1234567" give null.
        var digits = new string(code.Where(c => c is not (' ' or '-')).ToArray());
        return digits.Length is CodeLength && digits.All(char.IsAsciiDigit) ? digits : null;
    }

    /// <summary>Puts this pc's open sign-in down.</summary>
    public void Abandon(LoginStarted login)
    {
        ArgumentNullException.ThrowIfNull(login);
        // Once the record is removed, a later link for this id returns NotAskedHere.
        _pending.Remove(login.Id);
    }

    private async Task<SignInLinkOutcome> AfterConfirmAsync(LoginStarted login, SignInConfirm answer, ShareFailure failure, int? attemptsLeft, CancellationToken ct)
    {
        // Any answer not listed below falls through and counts as confirmed.
        switch (answer)
        {
            case SignInConfirm.Expired:
                // Only expiry drops the pending record; after a wrong code or a failure it stays,
                // so the person can try again.
                _pending.Remove(login.Id);
                return new SignInLinkOutcome(SignInLinkEnd.Expired, Account: null, string.Empty);
            case SignInConfirm.WrongCode:
                // For example, 1 gives "; 1 try left", 3 gives "; 3 tries left", and null adds
                // nothing.
                var left = attemptsLeft is { } n
                    ? FormattableString.Invariant($"; {n} {(n == 1 ? "try" : "tries")} left")
                    : "";
                return new SignInLinkOutcome(SignInLinkEnd.WrongCode, Account: null, $"that is not the code the sign-in page shows{left}");
            case SignInConfirm.Failed:
                return new SignInLinkOutcome(SignInLinkEnd.Failed, Account: null, AccountClient.Describe(failure));
        }

        // The service confirmed. If a wait for this sign-in is already running, wake it to collect the account;
        // otherwise wait for it here.
        if (_waiting.TryGetValue(login.Id, out var wake))
        {
            // Waking cancels that wait's current pause so it polls at once and stores the account
            // itself. This call therefore returns Confirmed with no account.
            wake();
            return new SignInLinkOutcome(SignInLinkEnd.Confirmed, Account: null, string.Empty);
        }

        // No wait was running, so this call waits. Cancelled is reported as Failed with its own
        // message; any other end passes the wait's message through.
        var outcome = await WaitAsync(login, ct).ConfigureAwait(false);
        return outcome.End switch
        {
            SignInEnd.SignedIn => new SignInLinkOutcome(SignInLinkEnd.SignedIn, outcome.Account, string.Empty),
            SignInEnd.Expired => new SignInLinkOutcome(SignInLinkEnd.Expired, Account: null, string.Empty),
            SignInEnd.Cancelled => new SignInLinkOutcome(SignInLinkEnd.Failed, Account: null, "the sign-in was stopped"),
            _ => new SignInLinkOutcome(SignInLinkEnd.Failed, Account: null, outcome.Message),
        };
    }
}
