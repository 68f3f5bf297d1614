/*
 * Mints, records and spends one-use launch passes. Issue draws 32 random bytes and encodes them
 * base64url as the pass, then stores the claim with its session and a two-minute deadline in a
 * dictionary guarded by one lock. TryTake removes the pass before it checks expiry and session, so
 * every attempt uses the pass up. Withdraw drops one pass, while Dispose drops them all and stops
 * further minting. IsWellFormed checks only the shape of a pass, and expired passes are swept only
 * during Issue.
 */
using System.Buffers.Text;
using System.Security.Cryptography;

namespace Qualelia.Core.Approval;

/// <summary>Everything a following <c>launch</c> has to satisfy before anything is written. Built from
/// arguments and configuration, so it is hashable before the spawn.</summary>
/// <param name="Project">The matched project, by canonical directory.</param>
/// <param name="Profile">The profile being launched.</param>
/// <param name="Directory">The directory the command runs in.</param>
/// <param name="Command">The argument vector — never joined into a command line.</param>
/// <param name="Preview">What opening the terminal would inherit.</param>
public sealed record LaunchClaim(
    string Project,
    string Profile,
    string Directory,
    IReadOnlyList<string> Command,
    EnvPreview Preview)
{
    /// <summary>Someone at the keyboard.</summary>
    public bool Pressed { get; init; }

    /// <summary>Whether the command gets a window.</summary>
    public bool OpensTerminal { get; init; }
}

/// <summary>
/// One-use receipts of a GUI approval: the host confirms the dialog, mints a pass naming the exact
/// launch, and the <c>launch</c> command it spawns spends that pass — both ends hold the same claim,
/// so what was approved is what runs.
///
/// <para>A pass is <em>bound to a session</em>: a <c>launch</c> only spends a pass minted in its own
/// session.</para>
/// </summary>
public sealed class LaunchPasses : IDisposable
{
    /// <summary>The environment variable a pass is handed over in.</summary>
    public const string EnvironmentVariable = "QUALELIA_LAUNCH";

    /// <summary>How long a pass waits before the launch spends it.</summary>
    public static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(2);

    /// <summary>43 characters: 32 random bytes, base64url-encoded with the padding stripped.</summary>
    public const int Length = 43;

    /// <summary>
    /// Every deadline is started and checked on this one provider, so minting and spending measure
    /// Lifetime on the same clock.
    /// </summary>
    private readonly TimeProvider _clock;
    /// <summary>
    /// Keyed by the pass text under ordinal comparison, so only an exact character-for-character
    /// match finds a claim.
    /// </summary>
    private readonly Dictionary<string, Issued> _passes = new(StringComparer.Ordinal);
    /// <summary>
    /// One lock serialises minting, sweeping, spending and disposal, and _disposed is read and
    /// written only under it.
    /// </summary>
    private readonly Lock _gate = new();
    private bool _disposed;

    /// <param name="clock">The clock expiry is measured on.</param>
    public LaunchPasses(TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(clock);
        _clock = clock;
    }

    /// <summary>Whether <paramref name="pass"/> has the shape this mint issues (not that it spends
    /// to anything).</summary>
    public static bool IsWellFormed([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] string? pass) =>
        pass is not null && pass.Length == Length && pass.All(static c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_');

    /// <summary>Mints a pass for <paramref name="claim"/> and records it as spendable by
    /// <paramref name="session"/>. Returns <c>null</c> once the surface is disposed: an ask that was
    /// still answering when everything is dying has approved nothing, and must not mint into a dead
    /// registry.</summary>
    public string? Issue(LaunchClaim claim, string session)
    {
        ArgumentNullException.ThrowIfNull(claim);
        // An empty session is refused because the session string is what TryTake later compares
        // against.
        ArgumentException.ThrowIfNullOrEmpty(session);

        // Drawn and encoded outside the lock to keep the critical section short; 32 bytes are 256
        // bits, and 256 / 6 = 42.67 rounds up to 43 unpadded base64url characters, matching
        // Length.
        var pass = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
        lock (_gate)
        {
            // Checked under the lock, so once Dispose has run no later Issue can add an entry.
            if (_disposed)
            {
                return null;
            }

            // Passes that were never spent are dropped here, so the registry does not grow with
            // dialogs. A stale pass could never be spent anyway.
            foreach (var stale in _passes.Where(pair => pair.Value.Expires.HasExpired(_clock)).Select(pair => pair.Key).ToList())
            {
                // The stale keys are first copied with ToList, because removing entries while
                // enumerating the dictionary's own query would break the enumeration.
                _passes.Remove(stale);
            }

            // The deadline starts at minting, so the spawned launch has Lifetime from this moment
            // to spend the pass.
            _passes[pass] = new Issued(claim, session, Deadline.Starting(_clock, Lifetime));
        }

        return pass;
    }

    /// <summary>
    /// Spends <paramref name="pass"/> if it was minted in <paramref name="session"/> and has not
    /// expired, handing out the claim it names: removed here, whether or not it matched. <c>false</c>
    /// for unknown, elsewhere-minted or expired.
    /// </summary>
    public bool TryTake(string pass, string session, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out LaunchClaim? claim)
    {
        ArgumentNullException.ThrowIfNull(pass);
        ArgumentNullException.ThrowIfNull(session);

        claim = null;
        lock (_gate)
        {
            // Removing before any check means an unknown, expired or wrong-session attempt also
            // consumes the pass, so no pass can be tried twice.
            if (!_passes.Remove(pass, out var issued))
            {
                return false;
            }

            // The comparison is ordinal, so a pass minted for session "a" fails when presented
            // from "A", and it is already gone by then.
            if (issued.Expires.HasExpired(_clock) || !string.Equals(issued.Session, session, StringComparison.Ordinal))
            {
                return false;
            }

            claim = issued.Claim;
            return true;
        }
    }

    /// <summary>Retracts a pass that answered nothing.</summary>
    public void Withdraw(string pass)
    {
        ArgumentNullException.ThrowIfNull(pass);
        lock (_gate)
        {
            // Removing a pass that was already spent, swept or never issued does nothing.
            _passes.Remove(pass);
        }
    }

    /// <summary>Retracts everything; no pass is issued afterwards.</summary>
    public void Dispose()
    {
        lock (_gate)
        {
            // Set under the same lock as Issue's check, so any Issue that takes the lock
            // afterwards returns null instead of repopulating the registry.
            _disposed = true;
            _passes.Clear();
        }
    }

    /// <summary>
    /// Private, so a claim leaves the registry only through TryTake.
    /// </summary>
    private sealed record Issued(LaunchClaim Claim, string Session, Deadline Expires);
}
