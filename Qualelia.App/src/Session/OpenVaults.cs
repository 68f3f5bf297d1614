/*
 * Keeps the set of vaults being served and keeps them in step. Every session enters through Place,
 * which asks the serve callback for its authority, wraps it with a file watch and hooks the
 * session's Locked and Opened events. OnLocked passes a shared-reason lock on to every other
 * session, except while LockAlone is locking that one session. OnOpened records the session's
 * file, lists the window's vault again and closes locked duplicates of the same file. Readers copy
 * the list under the gate and act on the copy outside it, so events raised while locking or
 * closing never run under the gate.
 */
using Qualelia.Core;
using Qualelia.Core.Approval;
using Qualelia.Core.Audit;
using Qualelia.Core.Browser;
using Qualelia.Core.Ownership;
using Qualelia.Core.Settings;

namespace Qualelia.App.Session;

/// <summary>
/// Every vault serving at once. When one locks for a shared reason (idle,
/// manual, shutdown, minimized, closed), the others lock with it, so a person
/// who has stepped away is not leaving a neighbouring vault open behind them.
/// </summary>
/// <remarks>List order is open order. Membership and the remembered file of
/// each session are guarded by one gate. Closing the vault the window shows
/// only hides it from the list until it opens again.</remarks>
internal sealed class OpenVaults : IIdleWatched, IDisposable
{
    private readonly Func<AppVaultSession> _newSession;
    /// <summary>
    /// Builds the authority for each placed session; when it throws, Place disposes that session
    /// and rethrows.
    /// </summary>
    private readonly Func<OpenVaults, AppVaultSession, AppAuthority> _serve;
    private readonly DesktopPreferences? _preferences;
    private readonly Lock _gate = new();
    private readonly List<OpenVault> _vaults = [];
    /// <summary>
    /// The file each session was added for or last opened with; PathOf prefers the session's own
    /// VaultPath over this.
    /// </summary>
    private readonly Dictionary<AppVaultSession, string> _paths = [];
    /// <summary>
    /// The session LockAlone is locking right now, or null; OnLocked compares each lock's sender
    /// against it.
    /// </summary>
    private AppVaultSession? _alone;
    /// <summary>
    /// Set when Close is given the window's vault and cleared when that vault opens; it only
    /// filters Listed.
    /// </summary>
    private bool _inViewClosed;
    private bool _disposed;

    internal OpenVaults(
        AppVaultSession inView,
        Func<AppVaultSession> newSession,
        Func<OpenVaults, AppVaultSession, AppAuthority> serve,
        DesktopPreferences? preferences = null)
    {
        ArgumentNullException.ThrowIfNull(inView);
        ArgumentNullException.ThrowIfNull(newSession);
        ArgumentNullException.ThrowIfNull(serve);
        _newSession = newSession;
        _serve = serve;
        _preferences = preferences;
        // Pairings receives callbacks, not a list, so each time it asks it sees the set as it
        // stands then.
        Pairings = new(BrowserPairings.In(inView.Home), PairingVaults, LockedNames);
        // If serving the window's vault fails, its session is disposed and construction fails
        // before preferences are subscribed.
        InView = Place(inView);
        if (_preferences is not null)
            _preferences.Changed += OnPreferencesChanged;
    }

    /// <summary>The screen's prompt turns: one request reaches one vault's user, and never two at once.</summary>
    internal PromptTurns Turns { get; } = new();

    /// <summary>The browser pairings, served over every open vault.</summary>
    internal OwnerPairings Pairings { get; }

    /// <summary>The vault the window shows.</summary>
    internal OpenVault InView { get; }

    /// <summary>Every vault serving, unlocked or not, in opening order.</summary>
    internal IReadOnlyList<OpenVault> All
    {
        get
        {
            // A copy is returned so callers can lock or close sessions while vaults are added or
            // removed.
            using (_gate.EnterScope())
                return [.. _vaults];
        }
    }

    /// <summary>The vaults with masters held.</summary>
    internal IReadOnlyList<OpenVault> Unlocked => [.. All.Where(vault => vault.Session.IsUnlocked)];

    /// <summary>What the chooser lists besides the others: a vault the user closed does not come back beside itself.</summary>
    internal IReadOnlyList<OpenVault> Listed
    {
        get
        {
            using (_gate.EnterScope())
                return [.. _vaults.Where(vault => !_inViewClosed || vault != InView || vault.Session.IsUnlocked)];
        }
    }

    /// <summary>Raised when any vault locks, for any reason.</summary>
    internal event EventHandler<VaultLockReason>? Locked;

    /// <summary>Raised when any session unlocks, to whichever window sits on top of it.</summary>
    internal event EventHandler? Opened;

    /// <summary>Raised when the set itself changes, as opposed to a vault within it cycling.</summary>
    internal event EventHandler? PlacesChanged;

    /// <summary>The declared file a session serves or will serve, when it has one. Null for a vault not yet chosen.</summary>
    internal string? PathOf(AppVaultSession session)
    {
        ArgumentNullException.ThrowIfNull(session);
        // The declared path wins; the remembered one covers a vault added by path but not yet
        // opened.
        if (session.VaultPath is { } path)
            return path;
        using (_gate.EnterScope())
            return _paths.GetValueOrDefault(session);
    }

    /// <summary>The vault already serving this file, if exactly this file is.</summary>
    internal OpenVault? Holding(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        // Only Listed is searched, so a hidden window vault on this file does not count, and
        // Add(path) serves a new vault instead.
        return Listed.FirstOrDefault(vault => PathOf(vault.Session) is { } vaultPath && ChosenVault.Same(vaultPath, path));
    }

    /// <summary>The first vault serving a file with this base name, if any is.</summary>
    internal OpenVault? Named(string name) => Listed.FirstOrDefault(
        vault => PathOf(vault.Session) is { } path
            && string.Equals(Path.GetFileNameWithoutExtension(path), name, StringComparison.Ordinal));

    /// <summary>Whether a lock draws the rest of the accounts' locks with it, or stays with the vault that earned it.</summary>
    internal static bool LocksTogether(VaultLockReason reason) => reason switch
    {
        VaultLockReason.Idle or VaultLockReason.Manual or VaultLockReason.Shutdown or VaultLockReason.Minimized or VaultLockReason.Closed => true,
        _ => false,
    };

    /// <summary>A new vault, serving but locked, for the user to locate or create.</summary>
    internal OpenVault Add()
    {
        using (_gate.EnterScope())
            ObjectDisposedException.ThrowIf(_disposed, this);
        // Place runs outside the gate because the serve callback may take any amount of time.
        var vault = Place(_newSession());
        PlacesChanged?.Invoke(this, EventArgs.Empty);
        return vault;
    }

    /// <summary>A new vault, serving but locked, for the named vault file to be opened from the locked screen.</summary>
    internal OpenVault Add(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        // The full path is what Holding compares and what _paths keeps.
        var full = Path.GetFullPath(path);
        // A vault already on this file is returned as it is, and no PlacesChanged is raised.
        if (Holding(full) is { } held)
            return held;
        var vault = Add();
        using (_gate.EnterScope())
            _paths[vault.Session] = full;
        // Add already raised PlacesChanged before the path was recorded; this second event lets
        // listeners see the file name.
        PlacesChanged?.Invoke(this, EventArgs.Empty);
        return vault;
    }

    /// <summary>Serves every vault this account remembers whose file exists and is not served yet, locked and unopened.</summary>
    internal void HoldAccount()
    {
        // Files that no longer exist are skipped; each one added raises PlacesChanged twice.
        foreach (var path in LocalAccount.Vaults(InView.Session.Home))
            if (Holding(path) is null && File.Exists(path))
                _ = Add(path);
    }

    /// <summary>Closes one vault and forgets its file from the account's remembered vaults. Returns false if forgetting it failed.</summary>
    internal bool Remove(OpenVault vault)
    {
        ArgumentNullException.ThrowIfNull(vault);
        // Read before Close, which removes the session from _paths.
        var path = PathOf(vault.Session);
        Close(vault);
        // With no known file there is nothing to forget, so true. The window's vault is only
        // hidden, yet its file is still forgotten.
        return path is null || RememberedVaults.Forget(vault.Session.Home, path);
    }

    private OpenVault Place(AppVaultSession session)
    {
        AppAuthority authority;
        try
        {
            authority = _serve(this, session);
        }
        catch
        {
            session.Dispose();
            throw;
        }
        var vault = new OpenVault(session, authority, new VaultFileWatch(session));
        session.Locked += OnLocked;
        session.Opened += OnOpened;
        using (_gate.EnterScope())
            _vaults.Add(vault);
        return vault;
    }

    /// <summary>Locks one vault alone and stops serving it. The window's own vault is only left out of the list.</summary>
    internal void Close(OpenVault vault)
    {
        ArgumentNullException.ThrowIfNull(vault);
        // LockAlone first, so closing one vault never locks the others, even though the reason is
        // Manual.
        LockAlone(vault);
        if (vault == InView)
        {
            // The window's own vault stays serving; it is only hidden until it opens again.
            using (_gate.EnterScope())
                _inViewClosed = true;
            PlacesChanged?.Invoke(this, EventArgs.Empty);
            return;
        }
        using (_gate.EnterScope())
        {
            // A vault already removed, by another Close or by Dispose, is not dropped a second
            // time.
            if (!_vaults.Remove(vault)) return;
            _paths.Remove(vault.Session);
        }
        Drop(vault);
        PlacesChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Locks every vault for one reason.</summary>
    internal void LockAll(VaultLockReason reason)
    {
        // Iterates a copy, because each lock raises Locked and OnLocked may lock sessions in turn.
        foreach (var vault in All)
            vault.Session.Lock(reason);
    }

    /// <summary>Locks every vault on the sessions' own thread.</summary>
    internal Task LockAllAsync(VaultLockReason reason) =>
        AppVaultSession.OnItsOwnThread(() => LockAll(reason));

    /// <summary>Locks one vault without drawing the others with it.</summary>
    internal void LockAlone(OpenVault vault, VaultLockReason reason = VaultLockReason.Manual)
    {
        ArgumentNullException.ThrowIfNull(vault);
        // Set before the lock so OnLocked, reached from inside Lock, sees which session to leave
        // alone; the finally clears it even when Lock throws, so later locks still spread.
        Volatile.Write(ref _alone, vault.Session);
        try
        {
            vault.Session.Lock(reason);
        }
        finally
        {
            Volatile.Write(ref _alone, null);
        }
    }

    /// <summary>Locks one vault alone on the sessions' own thread.</summary>
    internal Task LockAloneAsync(OpenVault vault, VaultLockReason reason = VaultLockReason.Manual) =>
        AppVaultSession.OnItsOwnThread(() => LockAlone(vault, reason));

    /// <summary>Marks every vault as used.</summary>
    public void Touch()
    {
        foreach (var vault in All)
            vault.Session.Touch();
    }

    /// <summary>Has every session reevaluate itself.</summary>
    public void Reevaluate()
    {
        foreach (var vault in All)
            vault.Session.Reevaluate();
    }

    /// <summary>Asks each vault's authority to show its prompt; true if any did.</summary>
    internal bool ShowPrompt() => All.Any(vault => vault.Authority.ShowPrompt());

    /// <summary>True while any vault's user is being asked something.</summary>
    internal bool IsAsking => All.Any(vault => vault.Authority.IsAsking);

    /// <summary>The base name of the file a session serves, or null when it declares none.</summary>
    internal static string? NameShown(AppVaultSession session)
    {
        ArgumentNullException.ThrowIfNull(session);
        // Unlike PathOf, only the session's declared path is used, so a vault added by path but
        // not yet opened gives null.
        var path = session.VaultPath;
        return path is null ? null : Path.GetFileNameWithoutExtension(path);
    }

    /// <summary>The audit checkpoint keys of every other vault currently open.</summary>
    internal IReadOnlyList<AuditCheckpointKey> KeysBesides(AppVaultSession session)
    {
        ArgumentNullException.ThrowIfNull(session);
        List<AuditCheckpointKey> keys = [];
        // The asking session is skipped by reference, not by file.
        foreach (var vault in All)
            if (vault.Session != session)
                try
                {
                    if (vault.Session.Identity is { } identity
                        && AuditCheckpointKey.Read(vault.Session.Unlocked, identity) is { } key)
                        keys.Add(key);
                }
                catch (ObjectDisposedException)
                {
                    // Closed since this was asked: skipped.
                }
        return keys;
    }

    private List<PairingVault> PairingVaults()
    {
        List<PairingVault> vaults = [];
        foreach (var open in All)
        {
            var session = open.Session;
            // Only a session that is unlocked for its current lifetime is offered.
            if (session.Lifetime is not { } lifetime
                || session.UnlockedFor(lifetime) is not { } live)
                continue;
            vaults.Add(new(
                live,
                edit => SessionHost.Saved(session.WriteFor(lifetime, edit, changed => changed))));
        }
        return vaults;
    }

    /// <summary>The base names of the locked vaults' files.</summary>
    private List<string> LockedNames() =>
        Listed.Where(vault => !vault.Session.IsUnlocked)
            .Select(vault => PathOf(vault.Session))
            .OfType<string>()
            .Select(Path.GetFileNameWithoutExtension)
            .OfType<string>()
            .ToList();

    /// <summary>Disposes the set on the sessions' own thread when the app closes.</summary>
    internal Task QuitAsync() => AppVaultSession.OnItsOwnThread(Dispose);

    /// <summary>
    /// Stops listening to preferences and drops every vault, disposing its
    /// file watch and authority. Used when the app closes.
    /// </summary>
    public void Dispose()
    {
        List<OpenVault> vaults;
        using (_gate.EnterScope())
        {
            // A second Dispose returns here; clearing the list makes any later Close find nothing
            // to remove.
            if (_disposed) return;
            _disposed = true;
            vaults = [.. _vaults];
            _vaults.Clear();
        }
        if (_preferences is not null)
            _preferences.Changed -= OnPreferencesChanged;
        foreach (var vault in vaults)
            Drop(vault);
    }

    /// <summary>Unhooks one vault's events and disposes its watch and authority.</summary>
    private void Drop(OpenVault vault)
    {
        // Events are unhooked before disposing, so a late lock or open from this session no longer
        // reaches the set.
        vault.Session.Locked -= OnLocked;
        vault.Session.Opened -= OnOpened;
        vault.Watch.Dispose();
        vault.Authority.Dispose();
    }

    private void OnLocked(object? sender, VaultLockReason reason)
    {
        var alone = Volatile.Read(ref _alone);
        // Example: A and B are open. LockAlone(A) sets _alone to A, A's Manual lock arrives with
        // sender A, and B stays open. An Idle lock raised by A on its own has sender A and _alone
        // null, so B is locked too.
        if (LocksTogether(reason) && sender != alone)
            foreach (var vault in All.Where(vault => vault.Session != sender))
                vault.Session.Lock(reason);
        // Raised for every lock, shared or not, after any others have been locked.
        Locked?.Invoke(sender, reason);
    }

    private void OnOpened(object? sender, EventArgs e)
    {
        // Only a session that declares its file is recorded and remembered.
        if (sender is not AppVaultSession session || session.VaultPath is not { } path)
            return;
        List<OpenVault> replaced;
        using (_gate.EnterScope())
        {
            _paths[session] = path;
            // The window's own vault is listed again once it opens.
            if (session == InView.Session)
                _inViewClosed = false;
            // One vault serves each file at a time: a locked one on the same file is closed.
            replaced = [.. _vaults.Where(vault =>
                vault.Session != session
                && !vault.Session.IsUnlocked
                && _paths.TryGetValue(vault.Session, out var other)
                && ChosenVault.Same(other, path))];
        }
        // Closed outside the gate because Close takes the gate itself and raises PlacesChanged.
        foreach (var vault in replaced)
            Close(vault);
        // Runs after the duplicates are closed, with the session's home and the path it declared.
        LocalAccount.Hold(session.Home, path);
        Opened?.Invoke(sender, e);
    }

    private void OnPreferencesChanged(object? sender, EventArgs e)
    {
        // Safe to dereference: this handler is subscribed only when preferences were given. The
        // clamp is computed once, and only sessions whose timeout differs are changed.
        var timeout = AppVaultSession.Clamp(_preferences!.IdleTimeout);
        foreach (var vault in All.Where(vault => vault.Session.IdleTimeout != timeout))
            vault.Session.IdleTimeout = timeout;
    }
}
