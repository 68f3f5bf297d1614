/*
 * One vault as the window holds it: locked until it is opened, created or restored, then unlocked
 * under this process's claim on the file and a lifetime of its own, until it locks. Opening maps
 * every way a key or file can fail to an UnlockOutcome with the sentence to show. Writes go through
 * Write, which runs the edit against the vault unlocked for that lifetime and saves it. Locking
 * ends the lifetime, disposes the vault and lets the claim go, then raises Locked. Touch and
 * Reevaluate keep the idle time: a Reevaluate after IdleTimeout without a Touch locks with Idle.
 * The session's work that may block (locking, quitting) runs on one exclusive scheduler through
 * OnItsOwnThread, so two of them never run at once.
 */
using Qualelia.Core;
using Qualelia.Core.Ownership;

namespace Qualelia.App.Session;

/// <summary>One vault the window can open, write to and lock.</summary>
internal sealed class AppVaultSession : IIdleWatched, IDisposable
{
    /// <summary>The shortest and longest idle timeout a preference may set.</summary>
    private static readonly TimeSpan _shortest = TimeSpan.FromMinutes(1), _longest = TimeSpan.FromHours(24);

    /// <summary>The sessions' own thread: one piece of work at a time, off the UI thread.</summary>
    private static readonly TaskScheduler _own = new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler;

    private readonly Lock _gate = new();
    private Vault? _vault;
    private VaultClaim? _claim;
    private SessionLifetime? _lifetime;
    private DateTimeOffset _used;
    private TimeSpan _idleTimeout;
    private bool _disposed;

    internal AppVaultSession(string home, TimeSpan? idleTimeout = null, TimeProvider? clock = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(home);
        Home = home;
        Clock = clock ?? TimeProvider.System;
        _idleTimeout = idleTimeout ?? TimeSpan.FromMinutes(15);
        _used = Clock.GetUtcNow();
    }

    /// <summary>Runs <paramref name="action"/> on the sessions' own thread, after any work already queued there.</summary>
    internal static Task OnItsOwnThread(Action action) =>
        Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.DenyChildAttach, _own);

    /// <summary>An idle timeout a preference asks for, held between one minute and a day.</summary>
    internal static TimeSpan Clamp(TimeSpan timeout) =>
        timeout < _shortest ? _shortest : timeout > _longest ? _longest : timeout;

    /// <summary>The qualelia home whose claims, settings and recent list this session uses.</summary>
    internal string Home { get; }

    internal TimeProvider Clock { get; }

    /// <summary>How long the vault may go untouched before it locks.</summary>
    internal TimeSpan IdleTimeout
    {
        get { using (_gate.EnterScope()) return _idleTimeout; }
        set { using (_gate.EnterScope()) _idleTimeout = value; }
    }

    /// <summary>The vault file last opened here, kept while it is locked so it can be opened again.</summary>
    internal string? VaultPath { get; private set; }

    /// <summary>The vault file as this home names it, once there is one.</summary>
    internal VaultIdentity? Identity => VaultPath is { } path ? VaultIdentity.Of(Home, path) : null;

    /// <summary>The open vault, or null while locked.</summary>
    internal Vault? Unlocked
    {
        get { using (_gate.EnterScope()) return _lifetime is { IsLive: true } ? _vault : null; }
    }

    internal bool IsUnlocked => Unlocked is not null;

    /// <summary>This unlock's lifetime, or null while locked.</summary>
    internal SessionLifetime? Lifetime
    {
        get { using (_gate.EnterScope()) return _lifetime; }
    }

    /// <summary>Who holds the file, when the last open was refused because another program does.</summary>
    internal VaultHolder? HeldBy { get; private set; }

    /// <summary>This process, as the holder of the vault while it is unlocked.</summary>
    internal VaultHolder? Owner => IsUnlocked ? new VaultHolder(OwnerKind.DesktopApp, Environment.ProcessId) : null;

    /// <summary>Raised after the vault locks, with the reason, on the thread that locked it.</summary>
    internal event EventHandler<VaultLockReason>? Locked;

    /// <summary>Raised after a vault is opened, created or restored.</summary>
    internal event EventHandler? Opened;

    /// <summary>The vault, only for the lifetime it was unlocked under.</summary>
    internal Vault? UnlockedFor(SessionLifetime lifetime)
    {
        using (_gate.EnterScope())
            return ReferenceEquals(lifetime, _lifetime) && lifetime.IsLive ? _vault : null;
    }

    /// <summary>
    /// Opens the vault at <paramref name="path"/> with <paramref name="key"/>; on anything but
    /// <see cref="UnlockOutcome.Opened"/>, <paramref name="problem"/> says why.
    /// </summary>
    internal UnlockOutcome Open(string path, VaultKeyParts key, out string? problem, Qualelia.Core.HardwareKeys.HardwareKey? hardwareKey = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        ArgumentNullException.ThrowIfNull(key);
        var full = Path.GetFullPath(path);
        problem = null;
        if (!File.Exists(full))
        {
            problem = $"{Path.GetFileName(full)} is not there any more. Locate it, or choose another vault.";
            return UnlockOutcome.NotFound;
        }
        // Opening the same file again under the claim this session already holds reuses it.
        VaultClaim? claim = null;
        try
        {
            claim = Claim(full);
            var vault = Vault.Open(full, key, hardwareKey);
            Install(full, claim, vault);
            return UnlockOutcome.Opened;
        }
        catch (Exception exception) when (exception is VaultException or IOException or UnauthorizedAccessException)
        {
            claim?.Dispose();
            (var outcome, problem) = exception switch
            {
                InvalidMasterPasswordException => (UnlockOutcome.WrongPassword, "That password doesn't open this vault. Check it and try again."),
                UnreadableKeyfileException unreadable => (UnlockOutcome.KeyfileUnusable, unreadable.Message),
                Qualelia.Core.HardwareKeys.HardwareKeyException hardware => (UnlockOutcome.HardwareKeyFailed, hardware.Message),
                HeldException held => (UnlockOutcome.HeldElsewhere, held.Message),
                FileNotFoundException when key.KeyfilePath is not null => (UnlockOutcome.KeyfileUnusable, "The key file is not there any more. Choose it again."),
                _ => (UnlockOutcome.Failed, exception.Message),
            };
            return outcome;
        }
    }

    /// <summary>Creates a vault at <paramref name="path"/> and opens it; anything but Created leaves this session as it was.</summary>
    internal VaultCreationOutcome Create(string path, ReadOnlySpan<char> password, ReadOnlySpan<char> confirmation,
        string? keyfilePath, out string failure)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        var full = Path.GetFullPath(path);
        VaultClaim claim;
        try
        {
            claim = Claim(full);
        }
        catch (HeldException held)
        {
            failure = held.Message;
            return VaultCreationOutcome.Failed;
        }
        var outcome = VaultCreation.TryCreate(claim, full, password, confirmation, keyfilePath, out var created, out failure);
        if (outcome != VaultCreationOutcome.Created || created is null)
        {
            claim.Dispose();
            return outcome;
        }
        Install(full, claim, created);
        return outcome;
    }

    /// <summary>
    /// Opens the backup at <paramref name="backup"/> with <paramref name="key"/> and writes it over
    /// <paramref name="vaultPath"/>, keeping the file it replaces among that vault's backups; then
    /// the restored vault is open here. Returns the kept copy, or null when nothing was there.
    /// </summary>
    /// <exception cref="VaultException">The backup does not open, or could not be written.</exception>
    internal VaultBackup? Restore(string backup, string vaultPath, VaultKeyParts key)
    {
        var full = Path.GetFullPath(vaultPath);
        using (var check = Vault.Open(backup, key))
            _ = check.ReadEntries().Count();
        // The file being restored over is let go first, then copied aside before it is replaced.
        if (ChosenSame(full))
            Lock(VaultLockReason.Replaced);
        var claim = Claim(full);
        try
        {
            VaultBackup? kept = null;
            if (File.Exists(full))
                kept = Vault.KeepCopy(full, Clock.GetUtcNow());
            File.Copy(backup, full, true);
            Install(full, claim, Vault.Open(full, key));
            return kept;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            claim.Dispose();
            throw new VaultRestoreException(exception.Message, exception);
        }
        catch
        {
            claim.Dispose();
            throw;
        }
    }

    private bool ChosenSame(string full) => VaultPath is { } path && string.Equals(Path.GetFullPath(path), full, StringComparison.Ordinal);

    /// <summary>This process's claim on <paramref name="full"/>, or the holder named when another program has it.</summary>
    private VaultClaim Claim(string full)
    {
        try
        {
            var claim = VaultClaim.Take(Home, full, OwnerKind.DesktopApp);
            HeldBy = null;
            return claim;
        }
        catch (VaultException exception)
        {
            // A file this session holds itself is given up before it is claimed again.
            if (ChosenSame(full) && IsUnlocked)
            {
                Lock(VaultLockReason.Replaced);
                return VaultClaim.Take(Home, full, OwnerKind.DesktopApp);
            }
            HeldBy = VaultClaim.HolderOf(Home, full);
            throw new HeldException(HeldBy is { } holder
                ? $"{Path.GetFileName(full)} is open in another qualelia program (process {holder.ProcessId}). Close it there first."
                : exception.Message, exception);
        }
    }

    /// <summary>Makes <paramref name="vault"/> the one this session holds, locking any other first.</summary>
    private void Install(string full, VaultClaim claim, Vault vault)
    {
        Lock(VaultLockReason.Replaced);
        using (_gate.EnterScope())
        {
            _vault = vault;
            _claim = claim;
            _lifetime = new SessionLifetime();
            _used = Clock.GetUtcNow();
            VaultPath = full;
        }
        Opened?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Locks the vault: ends its lifetime, drops it from memory, lets the claim go and raises Locked.</summary>
    internal void Lock(VaultLockReason reason)
    {
        Vault? vault;
        VaultClaim? claim;
        SessionLifetime? lifetime;
        using (_gate.EnterScope())
        {
            if (_lifetime is null)
                return;
            (vault, claim, lifetime) = (_vault, _claim, _lifetime);
            (_vault, _claim, _lifetime) = (null, null, null);
        }
        lifetime.Dispose();
        vault?.Dispose();
        claim?.Dispose();
        Locked?.Invoke(this, reason);
    }

    /// <summary>Locks on the sessions' own thread.</summary>
    internal Task LockAsync(VaultLockReason reason) => OnItsOwnThread(() => Lock(reason));

    /// <summary>The person used the vault just now.</summary>
    internal void Touch()
    {
        using (_gate.EnterScope())
            _used = Clock.GetUtcNow();
    }

    /// <summary>Locks with <see cref="VaultLockReason.Idle"/> once the vault has gone untouched for the idle timeout.</summary>
    internal void Reevaluate()
    {
        bool idle;
        using (_gate.EnterScope())
            idle = _lifetime is not null && Clock.GetUtcNow() - _used >= _idleTimeout;
        if (idle)
            Lock(VaultLockReason.Idle);
    }

    /// <summary>Runs <paramref name="edit"/> on the unlocked vault and saves it when <paramref name="changed"/> says it changed something.</summary>
    internal WriteResult<T> Write<T>(Func<Vault, T> edit, Func<T, bool> changed) =>
        Lifetime is { } lifetime ? WriteFor(lifetime, edit, changed) : new(WriteOutcome.Locked, default!);

    /// <summary>Like <see cref="Write{T}"/>, only while the vault is still unlocked for <paramref name="lifetime"/>.</summary>
    internal WriteResult<T> WriteFor<T>(SessionLifetime lifetime, Func<Vault, T> edit, Func<T, bool> changed) =>
        Saving(lifetime, vault =>
        {
            var value = edit(vault);
            if (!changed(value))
                return new WriteResult<T>(WriteOutcome.NothingToSave, value);
            if (!lifetime.TryCommit())
                return new WriteResult<T>(WriteOutcome.Locked, value);
            vault.Save();
            return new WriteResult<T>(WriteOutcome.Saved, value);
        });

    /// <summary>Hands the unlocked vault and its save to <paramref name="whole"/>, which saves when it is ready.</summary>
    internal WriteResult<T> WriteWhole<T>(Func<Vault, Action, T> whole) =>
        Lifetime is { } lifetime
            ? Saving(lifetime, vault => new WriteResult<T>(WriteOutcome.Saved, whole(vault, vault.Save)))
            : new(WriteOutcome.Locked, default!);

    private WriteResult<T> Saving<T>(SessionLifetime lifetime, Func<Vault, WriteResult<T>> write)
    {
        if (UnlockedFor(lifetime) is not { } vault)
            return new(WriteOutcome.Locked, default!);
        try
        {
            var result = write(vault);
            Touch();
            return result;
        }
        catch (VaultChangedOnDiskException exception)
        {
            return new(WriteOutcome.ChangedOnDisk, default!, exception.Message);
        }
        catch (Exception exception) when (exception is VaultException or IOException or UnauthorizedAccessException)
        {
            return new(WriteOutcome.Failed, default!, exception.Message);
        }
        catch (ObjectDisposedException)
        {
            return new(WriteOutcome.Locked, default!);
        }
    }

    void IIdleWatched.Touch() => Touch();

    void IIdleWatched.Reevaluate() => Reevaluate();

    /// <summary>Locks, and takes no vault again.</summary>
    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;
        Lock(VaultLockReason.Closed);
    }

    /// <summary>The file is held by another program.</summary>
    private sealed class HeldException(string message, Exception inner) : VaultException(message, inner);
}
