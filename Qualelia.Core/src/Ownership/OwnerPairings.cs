/*
 * Keeps the in-memory state around paired browsers: when each pairing last matched, which browser
 * sessions are connected now, and a single turn for asking the host to show a prompt. Callers take
 * the turn with TryTakeTurn, hand it back with EndTurn, and report each outcome through Refused or
 * Paired, which sets how long the next turn is held back. The turn state, the refusal count and
 * the session list share one lock. Last uses sit in a concurrent dictionary and are lost when the
 * process ends. The cache lists come from the delegates passed in.
 */
using System.Collections.Concurrent;
using Qualelia.Core.Browser;
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Ownership;

/// <summary>The pairings and nothing else: an owner that never paired anything is not an owner.</summary>
/// <remarks>
/// Holds no database and no secret: only who paired, when one of them last matched, whose turn it is,
/// what refusals have cost, and the sessions which are connected now.
/// </remarks>
public sealed class OwnerPairings
{
	/// <summary>Held back after the first refusal.</summary>
	public static readonly TimeSpan FirstHoldBack = TimeSpan.FromMinutes(1);
	/// <summary>The most any holding back grows: an hour.</summary>
	public static readonly TimeSpan LongestHoldBack = TimeSpan.FromHours(1);

	/// <summary>
	/// Keyed by pairing name with ordinal comparison, so names that differ only in case are
	/// separate entries; Used writes them and Forget removes them.
	/// </summary>
	private readonly ConcurrentDictionary<string, DateTimeOffset> _uses = new(StringComparer.Ordinal);
	private readonly Func<IReadOnlyList<PairingVault>> _unlocked;
	private readonly Func<IReadOnlyList<string>> _locked;
	/// <summary>
	/// Guarded by _gate, and Serving hands out copies, so callers never enumerate it while Serve or
	/// a cancellation changes it.
	/// </summary>
	private readonly List<SessionBrowsers> _serving = [];
	private readonly Lock _gate = new();

	/// <summary>
	/// True from a successful TryTakeTurn until EndTurn; this is what keeps a second prompt from
	/// starting while one is open.
	/// </summary>
	private bool _asking;
	/// <summary>
	/// Refusals since the last reset; zero means there is no holding back, and HoldBack is only
	/// ever called while it is above zero.
	/// </summary>
	private int _refusals;
	private DateTimeOffset _refusedAt;

	/// <summary>Owns the pairings and the last use of each one.</summary>
	public OwnerPairings(BrowserPairings file, Func<IReadOnlyList<PairingVault>>? unlocked = null,
		Func<IReadOnlyList<string>>? locked = null)
	{
		File = file ?? throw new ArgumentNullException(nameof(file));
		// Without delegates, both cache lists come back empty rather than null.
		_unlocked = unlocked ?? (static () => []);
		_locked = locked ?? (static () => []);
	}

	/// <summary>Raised when the pairings have changed.</summary>
	public event EventHandler? Changed;

	/// <summary>The file listing which browsers are trusted.</summary>
	public BrowserPairings File { get; }
	/// <summary>The host's show for a browser's request, absent until it is set.</summary>
	public Action<BrowserShow, string, NewLoginPage>? Show { get; set; }

	/// <summary>The last time the named pairing matched anything, or nothing while it never has since this process started.</summary>
	public DateTimeOffset? LastUse(string pairing) =>
		_uses.TryGetValue(pairing, out var at) ? at : null;

	/// <summary>The caches unlocked now.</summary>
	internal IReadOnlyList<PairingVault> Unlocked() => _unlocked();

	/// <summary>The caches locked now.</summary>
	internal IReadOnlyList<string> Locked() => _locked();

	/// <summary>The sessions connected now.</summary>
	internal IReadOnlyList<SessionBrowsers> Serving()
	{
		using (_gate.EnterScope())
			return _serving.ToArray();
	}

	/// <summary>Keeps the session among those served from now until the connection ends.</summary>
	internal void Serve(SessionBrowsers browsers, CancellationToken ended)
	{
		using (_gate.EnterScope())
			_serving.Add(browsers);
		// If the token has already been cancelled, Register runs the removal at once, so a session
		// whose connection ended beforehand is dropped straight away.
		ended.Register(() => { using (_gate.EnterScope()) _serving.Remove(browsers); });
	}

	/// <summary>Records that the named pairing has matched something.</summary>
	internal void Used(string pairing, DateTimeOffset at) => _uses[pairing] = at;

	/// <summary>Drops the record of a pairing which is no longer in the file.</summary>
	internal void Forget(string pairing) => _uses.TryRemove(pairing, out _);

	/// <summary>Tells the listeners that the pairings have changed.</summary>
	internal void Change() => Changed?.Invoke(this, EventArgs.Empty);

	/// <summary>Whether a show may be asked for now, and the time still to be spent in what was held back for the ones asked for before. Taken once, not read by each of them separately, so that it cannot be thought of again inside a question.</summary>
	internal bool TryTakeTurn(DateTimeOffset now, out TimeSpan holdBack)
	{
		using (_gate.EnterScope())
		{
			// The remaining wait is the end of the last holding back minus now; for example, two
			// refusals with the last at 10:00 hold back two minutes, so at 10:00:30 the remainder
			// is 90 seconds.
			holdBack = _refusals == 0 ? TimeSpan.Zero : _refusedAt + HoldBack(_refusals) - now;
			if (holdBack > TimeSpan.Zero)
				return false;
			// Zeroed so that a caller turned away only because a prompt is already open sees no
			// wait rather than a negative one.
			holdBack = TimeSpan.Zero;
			if (_asking)
				return false;
			// Checked and set under the same lock, so two callers can never both get the turn.
			_asking = true;
			return true;
		}
	}
	/// <summary>Hands the show over, so that the next question may be asked.</summary>
	internal void EndTurn()
	{
		using (_gate.EnterScope())
			_asking = false;
	}
	/// <summary>Counts one refusal, and holds back longer for each refusal before it. The count restarts once the last holding back has been over for the longest holding back.</summary>
	internal void Refused(DateTimeOffset now)
	{
		using (_gate.EnterScope())
		{
			// For example, three refusals with the last at 10:00 hold back until 10:04; a refusal
			// at 11:04 or later starts the count again from one, which gives one minute.
			if (_refusals > 0 && now - (_refusedAt + HoldBack(_refusals)) >= LongestHoldBack)
				_refusals = 0;
			_refusals++;
			_refusedAt = now;
		}
	}
	/// <summary>A show which completed successfully restarts holding back after the next refusal.</summary>
	internal void Paired()
	{
		using (_gate.EnterScope())
			_refusals = 0;
	}
	/// <summary>
	/// Doubles from one minute (1, 2, 4, 8, 16 and 32 minutes), and the 64 minutes of the seventh
	/// refusal is capped at 60; beyond seven the shift is skipped, so a large count cannot push the
	/// ticks out of range.
	/// </summary>
	private static TimeSpan HoldBack(int refusals) =>
		refusals <= 7 ? TimeSpan.FromTicks(Math.Min(FirstHoldBack.Ticks << (refusals - 1), LongestHoldBack.Ticks)) : LongestHoldBack;
}

/// <summary>One pairing to be drawn: what it records and when it last matched, which is nothing while it never has since this process started.</summary>
public sealed record PairingRow(BrowserPairing Pairing, DateTimeOffset? LastUsed);

/// <summary>The outcome of one removal: whether it came off, which is not whether it exists.</summary>
public sealed record PairingRemoval(bool Removed, string Reason);
