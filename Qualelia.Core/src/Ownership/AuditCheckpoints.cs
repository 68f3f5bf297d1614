/*
 * Counts successful appends to the audit log and asks the log for a signed checkpoint once 64 have
 * built up, and once more when sealed at exit. Watched must be called for the AppendFinished
 * handler to be attached, and it moves the handler whenever the lookup returns a different log
 * object, until sealing. All fields change only under one gate. The key is fetched between two
 * gate sections, so two threads may each fetch one, and Keep holds on to only the first.
 */
using System.Security.Cryptography;
using Qualelia.Core.Audit;

namespace Qualelia.Core.Ownership;

/// <summary>
/// Writes the audit's signed head for the vault the replica has open.
/// </summary>
/// <remarks>
/// A checkpoint is not a durability record - every append that reached the log is
/// already on the disk - so it is written after a burst of successful appends and
/// once more when sealed. The key is materialised outside the lock (the file read
/// and unwrap happen there), so a key that arrives after another was kept is zeroed
/// and dropped, and the sender does not block on the disk while holding the lock.
/// </remarks>
internal sealed class AuditCheckpoints
{
    /// <summary>
    /// The 64th unsigned success calls TryWrite; if that write does not succeed, the count stays at
    /// 64 or more, so every later success tries again.
    /// </summary>
    private const int PauseAfter = 64;

    private readonly Func<AuditLog?> _audit;
    private readonly Func<Vault?> _vault;
    private readonly VaultIdentity _identity;
    private readonly string _session;
    private readonly Lock _gate = new();

    /// <remarks>
    /// Guarded by <see cref="_gate"/>.
    /// </remarks>
    private AuditLog? _watched;
    /// <summary>
    /// Once kept, the same key is reused for every later checkpoint until Seal zeroes it.
    /// </summary>
    private AuditCheckpointKey? _key;
    private int _unsigned;
    private bool _sealed;

    /// <summary>Initializes checkpoints over how their log is found.</summary>
    /// <remarks>
    /// The log is looked up at each call rather than held, so a purge or a reopen
    /// cannot leave the replica writing checkpoints into a store it has let go of;
    /// the subscription follows the reference it last saw.
    /// </remarks>
    public AuditCheckpoints(Func<AuditLog?> audit, Func<Vault?> vault, VaultIdentity identity, string session)
    {
        _audit = audit;
        _vault = vault;
        _identity = identity;
        _session = session;
    }

    /// <summary>
    /// The current log, subscribed to the first time it is seen.
    /// </summary>
    /// <remarks>
    /// Subscribing here rather than at construction keeps a log that appears later
    /// in the replica's life in scope for the checkpoints.
    /// </remarks>
    internal AuditLog? Watched()
    {
        AuditLog? audit = _audit();
        using (_gate.EnterScope())
        {
            // The comparison is by reference: getting the same log object again changes nothing,
            // while a new object takes the handler off the old one, so appends on the old log stop
            // counting.
            if (audit is not null && !_sealed && !ReferenceEquals(audit, _watched))
            {
                _watched?.AppendFinished -= Appended;
                audit.AppendFinished += Appended;
                _watched = audit;
            }
        }

        return audit;
    }

    /// <summary>Stops watching and finishes whatever is unsigned, for exit.</summary>
    /// <remarks>
    /// Appends fewer than a burst would otherwise stay unsigned when the replica
    /// ends, so one last checkpoint is written here.
    /// </remarks>
    internal void Seal()
    {
        bool needsKey;
        using (_gate.EnterScope())
        {
            // A key is fetched only when there is unsigned work and none is held yet; otherwise
            // the second section uses whatever _key already holds.
            needsKey = !_sealed && _key is null && _unsigned > 0;
        }

        // Off the gate: the materialisation reads and decrypts a file. The write
        // itself stays ordered, after the kept key.
        AuditCheckpointKey? key = needsKey ? Key() : null;

        using (_gate.EnterScope())
        {
            Keep(key);
            if (_sealed)
            {
                return;
            }

            // With no key, TryWrite returns without writing and the remaining appends simply stay
            // unsigned; sealing goes ahead either way.
            if (_unsigned > 0)
            {
                TryWrite();
            }

            _sealed = true;
            _watched?.AppendFinished -= Appended;
            if (_key is not null)
            {
                CryptographicOperations.ZeroMemory(_key.Key);
            }
        }
    }

    private void Appended(string? failure)
    {
        // A failed append adds nothing to the count; only appends that reported no failure are
        // signed for.
        if (failure is not null)
        {
            return;
        }

        bool needsKey;
        AuditCheckpointKey? key;
        using (_gate.EnterScope())
        {
            if (_sealed)
            {
                return;
            }

            _unsigned++;
            needsKey = _key is null;
        }

        key = needsKey ? Key() : null;

        using (_gate.EnterScope())
        {
            Keep(key);
            if (!_sealed && _unsigned >= PauseAfter)
            {
                TryWrite();
            }
        }
    }

    private void Keep(AuditCheckpointKey? key)
    {
        if (key is null)
        {
            return;
        }

        // After sealing, or when another caller already kept a key, the newcomer is wiped at once,
        // so the surplus copy of the secret is not left in memory.
        if (_sealed || _key is not null)
        {
            CryptographicOperations.ZeroMemory(key.Key);
            return;
        }

        _key = key;
    }

    private AuditCheckpointKey? Key()
    {
        try
        {
            Vault? vault = _vault();
            if (vault is null)
            {
                return null;
            }

            // An audit that predates key minting is never signed: minting one on a
            // read path would rewrite the vault's header. The hook carries it with
            // the next real save instead.
            if (AuditCheckpoint.KeyOf(vault) is null)
            {
                // Until KeyOf finds a key, every call lands here and returns null, so appends keep
                // counting but are never signed.
                vault.BeforeEachSave = AuditCheckpoint.WriteNewKey;
                return null;
            }

            byte[]? saved = AuditCheckpoint.SavedKeyOf(vault);
            return saved is not null
                ? new AuditCheckpointKey(saved, _identity.Key)
                : null;
        }
        catch (ObjectDisposedException)
        {
            // The vault was disposed in the meantime: there is no key to hand out.
            return null;
        }
    }

    private void TryWrite()
    {
        try
        {
            AuditCheckpointKey? key = _key;
            if (key is null)
            {
                return;
            }

            AuditLog? audit = _watched;
            if (audit is not null && audit.TryCheckpoint(key, _session, out _))
            {
                // The count resets only on a successful checkpoint; a failed one leaves the
                // appends pending for the next attempt.
                _unsigned = 0;
            }
        }
        catch (ObjectDisposedException)
        {
            // A shutdown race, not a failure.
        }
    }
}
