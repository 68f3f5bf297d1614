/*
 * Keeps the state of one vault unlock: a live flag, the things it owns, an Ended token that fires
 * once, and a Waiting token that is replaced on each withdrawal. A save reads Waiting when it
 * begins and later hands that token back to TryCommitAfter. TryCommitAfter compares it with the
 * current token under the lock that End and Withdraw also take, so an end or withdrawal in between
 * makes the check fail. End and Withdraw change the state under the lock, then cancel and dispose
 * outside it.
 */
using System.Threading;

namespace Qualelia.Core.Ownership;

/// <summary>
/// Ties what belongs to one unlock of the vault to that unlock.
///
/// Whatever is attached with <see cref="Own"/> is disposed when the session ends. The
/// vault can also stop being the one the session began with while the session goes
/// on: it may be reloaded from its file, or merged with another program's save (see
/// <see cref="Withdraw(SessionWithdrawal)"/>). Anything waiting on an answer is told
/// about that through <see cref="Waiting"/>.
///
/// Ending, withdrawing and the checks a save makes before it writes all take one
/// lock. A save that passes <see cref="TryCommitAfter"/> was therefore not overtaken
/// by either at the moment it checked.
/// </summary>
public sealed class SessionLifetime : IDisposable
{
	// Checked and changed together, by the command checking whether it may save and the
	// code ending the session. A lock of its own makes which of them won a matter of
	// order rather than of timing.
	private readonly Lock _gate = new();
	/// <summary>
	/// Cancelled once, by End, and never replaced, unlike _waiting.
	/// </summary>
	private readonly CancellationTokenSource _ended = new();
	private readonly List<IDisposable> _owned = [];
	/// <summary>
	/// Replaced on every withdrawal; Withdraw cancels and disposes the old source, while End only
	/// cancels the current one.
	/// </summary>
	private CancellationTokenSource _waiting = new();
	private bool _live = true;
	/// <summary>
	/// Changed together with _waiting under the lock; TryCommitAfter compares a caller's token with
	/// this one by equality.
	/// </summary>
	private CancellationToken _waitingToken;
	/// <summary>
	/// Only the latest cause is kept, so a second withdrawal overwrites the first.
	/// </summary>
	private SessionWithdrawal _withdrawal;

	/// <summary>
	/// Starts a session of its own.
	/// </summary>
	public SessionLifetime() : this(VaultOwner.NewSession()) { }

	/// <summary>
	/// A session under the id its unlock was given.
	/// </summary>
	public SessionLifetime(string id) {
		// A null or empty id throws, so every session has a non-empty id.
		ArgumentException.ThrowIfNullOrEmpty(id);
		Id = id;
		Ended = _ended.Token;
		// The first Waiting token comes from the source created with the field.
		_waitingToken = _waiting.Token;
	}

	/// <summary>
	/// The session's id, so that one session can be told apart from the next.
	/// </summary>
	public string Id { get; }

	/// <summary>
	/// Cancelled when the session ends.
	/// </summary>
	public CancellationToken Ended { get; }

	/// <summary>
	/// Cancelled when the session is withdrawn or ends. A prompt or a save waiting on
	/// an answer listens to it.
	///
	/// <see cref="Withdraw(SessionWithdrawal)"/> gives it a new one.
	/// </summary>
	public CancellationToken Waiting {
		get {
			using (_gate.EnterScope()) {
				return _waitingToken;
			}
		}
	}

	/// <summary>
	/// Whether the session has not ended yet.
	/// </summary>
	public bool IsLive {
		get {
			using (_gate.EnterScope()) {
				return _live;
			}
		}
	}

	/// <summary>
	/// What one of its users is told when the session is withdrawn before a change lands.
	///
	/// A save already made is not changed back by either.
	/// </summary>
	internal string WithdrawnBecause {
		get {
			using (_gate.EnterScope()) {
				return _withdrawal == SessionWithdrawal.Merge
					? "the vault was merged with another program's save"
					: "the vault was reloaded from its file";
			}
		}
	}

	/// <summary>
	/// Attaches something to the session, and takes ownership of it.
	///
	/// It is disposed when the session ends, which happens at most once.
	///
	/// A session that has already ended disposes what it is handed instead of holding
	/// it, so work that finished after its session ended is not left attached to nothing.
	/// </summary>
	public T Own<T>(T owned) where T : IDisposable {
		ArgumentNullException.ThrowIfNull(owned);
		using (_gate.EnterScope()) {
			// The live check and the Add happen under one lock, so End cannot copy _owned between
			// them and miss this item.
			if (_live) {
				_owned.Add(owned);
				return owned;
			}
		}

		// Outside the lock: disposing work takes longer than saying no was meant to.
		owned.Dispose();
		// The same instance is returned either way; on this path it has already been disposed.
		return owned;
	}

	/// <summary>
	/// Whether the session still holds, for the place about to save to the vault and
	/// must not do that once it no longer does.
	/// </summary>
	public bool TryCommit() {
		using (_gate.EnterScope()) {
			// Unlike TryCommitAfter, this ignores withdrawals: a session that was withdrawn but
			// not ended still returns true.
			return _live;
		}
	}

	/// <summary>
	/// Whether a save that began against this session may still make its change: the
	/// session has not ended, and has not been withdrawn since the save took
	/// <paramref name="waiting"/> from <see cref="Waiting"/>.
	/// </summary>
	public bool TryCommitAfter(CancellationToken waiting) {
		using (_gate.EnterScope()) {
			// Example: a save reads token A, Withdraw swaps in a new source with token B, and then
			// TryCommitAfter(A) returns false even though _live is still true.
			return _live && waiting == _waitingToken;
		}
	}

	/// <summary>
	/// Withdraws the session without ending it, because the vault was reloaded from its
	/// file. Whatever is waiting on an answer is cancelled.
	/// </summary>
	public void Withdraw() {
		Withdraw(SessionWithdrawal.Reload);
	}

	/// <summary>
	/// Withdraws the session without ending it, because the vault is no longer the one
	/// it began with. A save still waiting for somebody's answer is told which cause it
	/// was.
	/// </summary>
	public void Withdraw(SessionWithdrawal cause) {
		CancellationTokenSource asking;
		using (_gate.EnterScope()) {
			// After End, withdrawing does nothing: End has already cancelled the waiting source.
			if (!_live) {
				return;
			}

			// What began waiting before this is cancelled below; what begins after it
			// waits on the new source.
			asking = _waiting;
			_waiting = new CancellationTokenSource();
			_waitingToken = _waiting.Token;
			_withdrawal = cause;
		}

		// The session no longer refers to the old source after the swap, so it is cancelled here,
		// outside the lock because cancelling runs callbacks, and then disposed.
		using (asking) {
			asking.Cancel();
		}
	}

	/// <summary>
	/// Ends the session, and disposes everything attached to it.
	/// </summary>
	public void End() {
		List<IDisposable> owned;
		CancellationTokenSource asking;
		using (_gate.EnterScope()) {
			if (!_live) {
				return;
			}

			// Set first, under the lock, so any later Own, TryCommit, TryCommitAfter or Withdraw
			// sees that the session has ended.
			_live = false;
			// The copy lets the disposals below run outside the lock, and _owned is emptied so
			// nothing is disposed twice.
			owned = [.. _owned];
			_owned.Clear();
			// _waiting is not replaced here, so once it is cancelled, Waiting keeps returning a
			// cancelled token.
			asking = _waiting;
		}

		// Outside the lock: cancelling runs callbacks, and disposing owned work takes time.
		asking.Cancel();
		_ended.Cancel();

		// Owned items are disposed in the order they were attached.
		foreach (IDisposable disposable in owned) {
			disposable.Dispose();
		}
	}

	/// <inheritdoc />
	public void Dispose() {
		// End does its work at most once, so calling Dispose after End only disposes the two
		// sources.
		End();
		_ended.Dispose();
		_waiting.Dispose();
	}
}
