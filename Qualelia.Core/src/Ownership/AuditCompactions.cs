/*
 * Compacts the audit log file once when started and then once a day. Each run signs with a
 * checkpoint key rebuilt from the vault's saved key and passes along any other keys supplied.
 * Start arms a single timer from the injected TimeProvider, Run can also be called directly, and
 * Dispose stops the timer and makes later runs return null. Every key is built fresh for its run
 * and zeroed in the finally block, so none outlives the run.
 */
using System.Security.Cryptography;
using Qualelia.Core.Audit;

namespace Qualelia.Core.Ownership;

/// <summary>
/// Compacts the audit log older than the preference on a schedule, signed in place.
/// </summary>
/// <remarks>
/// Every entry is already on the disk as it is appended, so this only moves old
/// entries out of the log once a day, signing the result with the vault's saved
/// checkpoint key.
/// </remarks>
internal sealed class AuditCompactions : IDisposable
{
    private readonly string? _auditPath;
    private readonly Func<Vault?> _vault;
    private readonly VaultIdentity _identity;
    private readonly string _session;
    /// <summary>
    /// Read at every run, so a changed retention preference applies from the next compaction
    /// without re-arming the timer.
    /// </summary>
    private readonly Func<int> _keepDays;
    private readonly TimeProvider _clock;
    private readonly Func<IReadOnlyList<AuditCheckpointKey>>? _otherKeys;

    /// <summary>The cadence: once a day.</summary>
    internal static readonly TimeSpan Every = TimeSpan.FromDays(1);

    private readonly Lock _gate = new();

    /// <remarks>
    /// Guarded by <see cref="_gate"/>.
    /// </remarks>
    private ITimer? _timer;
    private bool _disposed;
    private int _running;

    /// <summary>Initializes compactions over the log's path, the vault's saved key and the preference.</summary>
    /// <remarks>
    /// The path, the key source and the timer are injected rather than drawn from
    /// the application's statics and the thread pool, so the schedule can be tested
    /// in isolation - only <see cref="Start"/> arms the timer.
    /// </remarks>
    public AuditCompactions(
        string? auditPath,
        Func<Vault?> vault,
        VaultIdentity identity,
        string session,
        Func<int> keepDays,
        TimeProvider clock,
        Func<IReadOnlyList<AuditCheckpointKey>>? otherKeys = null)
    {
        _auditPath = auditPath;
        _vault = vault;
        _identity = identity;
        _session = session;
        _keepDays = keepDays;
        _clock = clock;
        _otherKeys = otherKeys;
    }

    /// <summary>Arms the daily timer, which runs once at once and then every day.</summary>
    internal void Start()
    {
        using (_gate.EnterScope())
        {
            // A second Start while the timer is armed, or any Start after Dispose, does nothing,
            // so at most one timer exists.
            if (!Volatile.Read(ref _disposed) && _timer is null)
            {
                // A due time of zero fires the first run right away; the period then repeats it
                // every day.
                _timer = _clock.CreateTimer(_ => Run(), null, TimeSpan.Zero, Every);
            }
        }
    }

    /// <summary>
    /// Runs one compaction against the log's own file and the replica's saved key.
    /// </summary>
    /// <remarks>
    /// A second run while one is in flight returns at once, so overlapping timer
    /// ticks cannot multiply the work. Every key read for the run is zeroed when it
    /// ends.
    /// </remarks>
    internal AuditCompactionResult? Run()
    {
        // Exchange sets the flag and returns its old value in one step, so of two overlapping
        // calls only the one that saw 0 goes on; the other gets null.
        if (Volatile.Read(ref _disposed) || Interlocked.Exchange(ref _running, 1) == 1)
        {
            return null;
        }

        AuditCheckpointKey? key = null;
        IReadOnlyList<AuditCheckpointKey> others = [];
        try
        {
            // From here on, null means no compaction happened: no log path, no open vault, or no
            // saved key.
            if (_auditPath is null)
            {
                return null;
            }

            Vault? vault = _vault();
            if (vault is null)
            {
                return null;
            }

            byte[]? saved = AuditCheckpoint.SavedKeyOf(vault);
            if (saved is null)
            {
                return null;
            }

            key = new AuditCheckpointKey(saved, _identity.Key);
            // The other keys are fetched only after the main key exists, and the finally block
            // zeroes whatever was actually obtained, even when Compact throws.
            others = _otherKeys?.Invoke() ?? [];
            return AuditCompaction.Compact(_auditPath, key, _keepDays(), _clock.GetUtcNow(), _session, others);
        }
        catch (ObjectDisposedException)
        {
            // The vault or log was disposed during this run: skip it.
            return null;
        }
        finally
        {
            if (key is not null)
            {
                CryptographicOperations.ZeroMemory(key.Key);
            }

            foreach (AuditCheckpointKey other in others)
            {
                CryptographicOperations.ZeroMemory(other.Key);
            }

            // Cleared last, after the keys are wiped, so the next tick can start a run.
            Volatile.Write(ref _running, 0);
        }
    }

    /// <summary>Stops the timer for every vault switch and exit.</summary>
    public void Dispose()
    {
        ITimer? timer;
        using (_gate.EnterScope())
        {
            Volatile.Write(ref _disposed, true);
            timer = _timer;
            _timer = null;
        }

        // Disposed outside the gate; a run already under way is not waited for.
        timer?.Dispose();
    }
}
