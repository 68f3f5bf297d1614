/*
 * Watches the file of one session's vault while it is open, and says when another program changed
 * it: the file on disk no longer matches what the open vault read or last saved. The watch follows
 * the session to each file it opens, and stops when the session locks.
 */
using Qualelia.Core;

namespace Qualelia.App.Session;

/// <summary>Tells when another program changed the open vault's file.</summary>
internal sealed class VaultFileWatch : IDisposable
{
    private readonly AppVaultSession _session;
    private readonly Lock _gate = new();
    private FileSystemWatcher? _watcher;
    private bool _disposed;

    internal VaultFileWatch(AppVaultSession session)
    {
        ArgumentNullException.ThrowIfNull(session);
        _session = session;
        _session.Opened += OnOpened;
        _session.Locked += OnLocked;
        if (session.IsUnlocked)
            Arm();
    }

    /// <summary>Whether the file changed under the open vault since it was read or saved.</summary>
    internal bool HasChanged { get; private set; }

    /// <summary>Raised, on a watcher thread, when another program changed the file.</summary>
    internal event EventHandler? Changed;

    private void OnOpened(object? sender, EventArgs e) => Arm();

    private void OnLocked(object? sender, VaultLockReason e)
    {
        using (_gate.EnterScope())
            Disarm();
        HasChanged = false;
    }

    private void Arm()
    {
        using (_gate.EnterScope())
        {
            Disarm();
            HasChanged = false;
            if (_disposed || _session.VaultPath is not { } path)
                return;
            try
            {
                _watcher = new FileSystemWatcher(Path.GetDirectoryName(path)!, Path.GetFileName(path))
                {
                    NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size | NotifyFilters.FileName,
                };
                _watcher.Changed += OnFileChanged;
                _watcher.Created += OnFileChanged;
                _watcher.Renamed += OnFileChanged;
                _watcher.EnableRaisingEvents = true;
            }
            catch (Exception exception) when (exception is ArgumentException or IOException or UnauthorizedAccessException)
            {
                // A file that cannot be watched is still saved with its on-disk check.
                Disarm();
            }
        }
    }

    private void OnFileChanged(object? sender, FileSystemEventArgs e)
    {
        try
        {
            // The vault's own saves leave the file matching what it wrote, so only another writer counts.
            if (_session.Unlocked?.SaveState().Status is not (VaultSaveStatus.ChangedOnDisk or VaultSaveStatus.Conflict))
                return;
        }
        catch (ObjectDisposedException)
        {
            return;
        }
        HasChanged = true;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void Disarm()
    {
        _watcher?.Dispose();
        _watcher = null;
    }

    public void Dispose()
    {
        _session.Opened -= OnOpened;
        _session.Locked -= OnLocked;
        using (_gate.EnterScope())
        {
            _disposed = true;
            Disarm();
        }
    }
}
