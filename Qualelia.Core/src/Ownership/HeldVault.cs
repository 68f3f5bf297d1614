/*
 * Holds the single unlocked vault and applies agents' edits to it. Two locks work together.
 * _editGate makes whole edits and merges take turns, and _gate guards only short reads and writes
 * of the shared fields; when both are held, _editGate is taken first. When a save is refused
 * because the file changed, Save merges at once through the SessionAuthority bound by
 * MergeThrough, and the file watcher reaches the same merge through MergeAnotherSave. A merge
 * installs its result through Swap, and the digest of bytes a merge refused is kept so the watcher
 * does not retry them. Events are raised only after the locks are released.
 */
using System.Security.Cryptography;

using Qualelia.Core.Agents;

namespace Qualelia.Core.Ownership;

/// <summary>
/// The program's one unlocked vault, edited on the agents' behalf while it is held.
/// </summary>
/// <remarks>
/// <para>
/// <b>Agents' edits go through the owner's handle.</b> An edit is made and saved under the edit gate; a save refused
/// because another program changed the file is merged at once, and the agent is told whether the merge took.
/// </para>
/// <para>
/// <b>The events fire after the edit gate is released</b>, on the thread that made the save or the merge.
/// </para>
/// </remarks>
public sealed class HeldVault : IWatchedVault, IDisposable
{
    // One digest short-circuits one refusal: the file watcher does not merge again bytes a merge already refused.
    //
    // Only the last key remembered.
    private readonly SessionLifetime _lifetime;
    private readonly TimeProvider _clock;
    /// <summary>
    /// _gate guards _vault, _authority, _surface, _refusedDigest and _disposed. It is held only for
    /// field reads and writes and a refused copy's disposal, never across a save, a merge or
    /// hashing the file.
    /// </summary>
    private readonly System.Threading.Lock _gate = new();
    /// <summary>
    /// _editGate makes edits and merges take turns, so an agent's edit never runs while a merge is
    /// replacing the vault.
    /// </summary>
    private readonly System.Threading.Lock _editGate = new();
    private Vault? _vault;
    private SessionAuthority? _authority;
    private string _surface = string.Empty;
    /// <summary>
    /// The hash of the file bytes the last unresolved merge refused, or null. Only one value is
    /// kept, so a second refused file overwrites the first.
    /// </summary>
    private byte[]? _refusedDigest;
    private bool _disposed;

    /// <summary>Creates a caretaker over the opened vault and its attach's lifetime.</summary>
    /// <param name="vault">The live opened vault.</param>
    /// <param name="lifetime">This attach's lifetime; reading stops the instant it ends.</param>
    /// <param name="clock">The owner's clock.</param>
    public HeldVault(Vault vault, SessionLifetime lifetime, TimeProvider? clock = null)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(lifetime);

        _vault = vault;
        _lifetime = lifetime;
        _clock = clock ?? TimeProvider.System;
    }

    /// <inheritdoc/>
    public ConflictedCopies ConflictedCopies { get; } = new();

    /// <summary>A merge saved another writer's changes into this file. (IWatchedVault.Merged)</summary>
    public event EventHandler<VaultMergeSave>? Merged;

    /// <summary>A save found local edits the file no longer carries. (IWatchedVault.LeftBehind)</summary>
    public event EventHandler<VaultLeftBehind>? LeftBehind;

    /// <summary>A save left an edit that was not flushed to the file.</summary>
    public event EventHandler? Unflushed;

    /// <inheritdoc/>
    public Vault? Open
    {
        // Returns null once the attach's lifetime ends or the caretaker is disposed, even though
        // _vault still references an object. After a merge it returns the swapped-in vault.
        get { using (_gate.EnterScope()) { return _lifetime.IsLive && !_disposed ? _vault : null; } }
    }

    /// <summary>The owner's clock. (IWatchedVault.Clock)</summary>
    public TimeProvider Clock => _clock;

    /// <summary>Whether a merge is called for: a bound caretaker and a file whose bytes no merge has refused. (IWatchedVault.MergesAnotherSave)</summary>
    public bool MergesAnotherSave
    {
        get
        {
            byte[]? refused;
            string path;
            using (_gate.EnterScope())
            {
                if (_authority is null || _disposed)
                {
                    return false;
                }

                refused = _refusedDigest;
                path = _vault!.Path;
            }

            // The file is hashed outside the gate. Example: a merge refused bytes with digest D.
            // While the file still hashes to D this returns false, and the first change to the
            // file makes it true again.
            return refused is null || !Same(refused, SourceSnapshot.Digest(path));
        }
    }

    ///<summary>No interactive surface is opening or locking this vault's session in the owner.</summary>
    event EventHandler IWatchedVault.Opened { add { } remove { } }
    /// <summary>
    /// Both events have empty accessors, so subscribers are discarded and nothing is ever raised.
    /// </summary>
    event EventHandler IWatchedVault.Locked { add { } remove { } }

    /// <summary>The vault, granted only to its own attach. (IWatchedVault.UnlockedFor)</summary>
    public Vault? UnlockedFor(SessionLifetime asked) => ReferenceEquals(asked, _lifetime) ? Open : null;

    /// <summary>Binds this caretaker to its authority. Runs once, before the file watcher starts. (IWatchedVault.MergeThrough)</summary>
    public void MergeThrough(SessionAuthority authority, string surface)
    {
        ArgumentNullException.ThrowIfNull(authority);
        ArgumentNullException.ThrowIfNull(surface);

        // Until this runs _authority is null, so MergeNow returns null and MergesAnotherSave
        // reports false.
        using (_gate.EnterScope())
        {
            _authority = authority;
            _surface = surface;
        }
    }

    /// <summary>
    /// Makes <em>an agent's</em> edit, under the edit gate and through the merge the file may need.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <see cref="VaultChangedOnDiskException"/> is caught where it is <em>thrown</em>, and the merge runs
    /// with the edit gate still held, so no second edit lands on the stale file in the gap between it and
    /// this method returning.
    /// </para>
    /// </remarks>
    public AgentSave Save(Func<Vault, bool> edit)
    {
        ArgumentNullException.ThrowIfNull(edit);

        AgentSave save;
        VaultMergeSave? merged = null;
        VaultLeftBehind? leftBehind = null;
        bool unflushed = false;

        using (_editGate.EnterScope())
        {
            // SaveNow runs under _editGate, so a merge from the file watcher cannot replace the
            // vault between the edit and its save.
            save = SaveNow(edit);

            if (save.Outcome is AgentSaveOutcome.Saved)
            {
                // The left-behind edits and the unflushed flag are collected only after a
                // successful save, and are raised as events once the gate is released.
                leftBehind = Open?.TakeLeftBehind();
                unflushed = Open?.TakeUnflushedSave() ?? false;
            }

            if (save.Outcome is AgentSaveOutcome.ChangedOnDisk)
            {
                // Merged at once, even for bytes a refusal already answered.
                merged = MergeNow(again: true);
                // A null merge leaves the original ChangedOnDisk answer in place. This happens
                // when the vault is locked, no authority is bound, or the save state is neither
                // Failed nor Conflict.
                if (merged is not null)
                {
                    // A merge that saved, or found nothing to save, counts as the agent's save
                    // succeeding. Any other outcome is reported with the merge's refusal text
                    // appended.
                    save = merged.Outcome is VaultMergeSaveOutcome.Saved or VaultMergeSaveOutcome.Nothing
                        ? AgentSave.Saved
                        : new AgentSave(AgentSaveOutcome.ChangedOnDisk, "another program changed the vault file, and qualelia could not merge it: " + VaultMergeSave.Refusal(merged.Outcome, merged.Reason));
                }
            }
        }

        // Raised after _editGate is released, so a slow handler does not hold up other edits or
        // merges.
        if (leftBehind is not null)
        {
            LeftBehind?.Invoke(this, leftBehind);
        }

        if (unflushed)
        {
            Unflushed?.Invoke(this, EventArgs.Empty);
        }

        Finish(merged);
        return save;
    }

    /// <summary>
    /// Merges the file another writer last saved into the open vault, under the edit gate.
    /// </summary>
    /// <remarks>The file watcher calls this. (IWatchedVault.MergeAnotherSave)</remarks>
    public VaultMergeSave? MergeAnotherSave()
    {
        VaultMergeSave? merged;

        using (_editGate.EnterScope())
        {
            merged = MergeNow(again: false);
        }

        Finish(merged);
        return merged;
    }

    /// <summary>
    /// The interface form discards the merge result; Merged still fires through Finish.
    /// </summary>
    void IWatchedVault.MergeAnotherSave() => _ = MergeAnotherSave();

    /// <summary>
    /// Makes an edit and saves it, mapping every way a refused save can fail to an answer the agent is
    /// actually given.
    /// </summary>
    private AgentSave SaveNow(Func<Vault, bool> edit)
    {
        // Open yields null after the lifetime ends or after Dispose, which is reported as locked
        // without calling edit.
        Vault? vault = Open;

        if (vault is null) return new AgentSave(AgentSaveOutcome.Locked, "the vault is locked");
        try
        {
            // An edit that reports no change is not saved, so an unchanged request never touches
            // the file.
            if (!edit(vault))
            {
                return AgentSave.Unchanged;
            }

            // A file changed on disk surfaces here as VaultChangedOnDiskException. It is caught
            // before the general VaultException so it gets its own outcome. An
            // ObjectDisposedException means the vault was disposed under the edit, and it is
            // answered as locked.
            vault.Save();
            return AgentSave.Saved;
        }
        catch (VaultChangedOnDiskException)
        {
            return new AgentSave(AgentSaveOutcome.ChangedOnDisk, "another program changed the vault file");
        }
        catch (VaultException ex)
        {
            return new AgentSave(AgentSaveOutcome.Failed, ex.Message);
        }
        catch (ObjectDisposedException)
        {
            return new AgentSave(AgentSaveOutcome.Locked, "the vault is locked");
        }
    }

    /// <summary>
    /// Merges, under the edit gate the caller already holds.
    /// </summary>
    /// <remarks><c>again: false</c> skips a file this caretaker already refused saving.</remarks>
    private VaultMergeSave? MergeNow(bool again)
    {
        // Read out under the gate; the merge itself runs outside it.
        Vault? vault;
        SessionAuthority? authority;
        string surface;
        using (_gate.EnterScope())
        {
            // The fields are copied under _gate; the merge then works with these locals even if
            // Swap or Dispose changes the fields.
            vault = _lifetime.IsLive && !_disposed ? _vault : null;
            authority = _authority;
            surface = _surface;
        }

        if (vault is null || authority is null)
        {
            return null;
        }

        // Read before the merge, so a refusal remembers the bytes it refused.
        byte[] digest = SourceSnapshot.Digest(vault.Path);
        // With again false, which is the watcher's call, bytes a merge already refused are
        // skipped. Save passes true and bypasses this check.
        using (_gate.EnterScope())
        {
            if (!again && Same(_refusedDigest, digest))
            {
                return null;
            }
        }

        try
        {
            // Only a vault whose save state is Failed or Conflict is merged. Any other status
            // returns null, so no Merged event fires.
            if (vault.SaveState().Status is not (VaultSaveStatus.Failed or VaultSaveStatus.Conflict))
            {
                return null;
            }
        }
        catch (ObjectDisposedException)
        {
            return null;
        }

        VaultMergeSave merged;
        try
        {
            // Swap is the callback through which the authority installs its merged copy. It
            // succeeds only if this vault is still the one held.
            merged = authority.Merge(vault, copy => Swap(vault, copy), surface);
        }
        catch (VaultException ex)
        {
            merged = new VaultMergeSave(VaultMergeSaveOutcome.SaveFailed, ex.Message);
        }
        catch (ObjectDisposedException)
        {
            // Locking the session mid-merge disposed the vault being merged.
            merged = new VaultMergeSave(VaultMergeSaveOutcome.Locked, "The vault was locked during the merge.");
        }

        // Example: a SaveFailed merge of bytes hashing to D sets _refusedDigest to D. A later
        // Saved, Nothing or Revoked outcome clears it, while Locked leaves whatever was stored
        // before.
        using (_gate.EnterScope())
        {
            // Only an unresolved file is remembered. Success changes the local file, and a lock refusal
            // is transient.
            if (merged.Outcome is VaultMergeSaveOutcome.Saved or VaultMergeSaveOutcome.Nothing
                or VaultMergeSaveOutcome.Revoked)
            {
                _refusedDigest = null;
            }
            else if (merged.Outcome is not VaultMergeSaveOutcome.Locked)
            {
                _refusedDigest = digest;
            }
        }

        return merged;
    }

    /// <summary>Puts a merge's answer on the event the owner is listening to.</summary>
    private void Finish(VaultMergeSave? merged)
    {
        if (merged is not null)
        {
            Merged?.Invoke(this, merged);
        }
    }

    /// <summary>
    /// Puts <paramref name="merged"/> in only if the session still holds <paramref name="expected"/>, and
    /// releases <paramref name="merged"/> exactly when that hand-off is refused.
    /// </summary>
    private bool Swap(Vault expected, Vault merged)
    {
        using (_gate.EnterScope())
        {
            // The merged copy is refused if the caretaker is disposed, the lifetime has ended, or
            // another swap already replaced expected. Refusing disposes the copy, so the caller
            // never has to.
            if (_disposed || !_lifetime.IsLive || !ReferenceEquals(_vault, expected))
            {
                merged.Dispose();
                return false;
            }

            _vault = merged;
        }

        // The old vault is disposed outside _gate, after _vault already points at its replacement.
        expected.Dispose();
        return true;
    }

    /// <summary>
    /// FixedTimeEquals returns false for arrays of different lengths, and a null remembered digest
    /// never matches.
    /// </summary>
    private static bool Same(byte[]? one, byte[] other)
        => one is not null && other is not null && CryptographicOperations.FixedTimeEquals(one, other);

    /// <summary>Releases the vault. Idempotent; no other member is usable afterwards.</summary>
    public void Dispose()
    {
        Vault? vault;
        using (_gate.EnterScope())
        {
            // Only the first call disposes. Once _disposed is set under _gate, Open, Swap and
            // MergeNow all treat the caretaker as gone.
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            vault = _vault;
        }

        // Disposes whichever vault is current, which is the merged replacement if a Swap has
        // happened.
        vault!.Dispose();
    }
}
