/*
 * Holds this process's copy of the settings file that the CLI shares, and writes changes so that
 * the other process's edits survive. Update and Record both re-read the file before saving. Update
 * overlays all of this process's settings but takes the vault fields and any agreement from disk.
 * Record applies one field change to whatever the disk copy holds. ReadAgreement pulls in an
 * agreement written elsewhere without saving anything, and only Update raises Changed.
 */
using Qualelia.Core.Audit;
using Qualelia.Core.Settings;

namespace Qualelia.App;

/// <summary>
/// The preferences the desktop app owns together with whichever app is also running:
/// the CLI edits settings while this process is up, so each change re-reads them first
/// and keeps the values another app owns.
/// </summary>
internal sealed class DesktopPreferences
{
    private readonly string _path;
    private AppSettings _current;

    /// <summary>
    /// Start from what is saved under <paramref name="home"/>.
    /// </summary>
    /// <param name="home">The QualeLia home the settings file lives under.</param>
    internal DesktopPreferences(string home)
    {
        _path = QualeliaHome.SettingsPath(home);
        _current = AppSettings.Load(_path);
    }

    /// <summary>The settings as this process last agreed on them.</summary>
    internal AppSettings Current => _current;

    /// <summary>How long the vault stays open after the last use.</summary>
    internal TimeSpan IdleTimeout => TimeSpan.FromSeconds(_current.IdleTimeoutSeconds);

    /// <summary>Whether minimizing this window covers it.</summary>
    internal bool LockWhenMinimized => _current.LockWhenMinimized;

    /// <summary>Whether closing this window leaves the app running in the tray.</summary>
    internal bool StaysInTray => _current.StayInTray ?? !OperatingSystem.IsLinux();

    /// <summary>Whether this window is drawn opaque.</summary>
    internal bool ReduceTransparency => _current.ReduceTransparency;

    /// <summary>A change saved to the settings file by this process.</summary>
    internal event EventHandler? Changed;

    /// <summary>Persist <paramref name="settings"/> to the settings file, keeping each field another app owns.</summary>
    /// <param name="settings">The settings to keep, carrying this process's changed values.</param>
    internal bool Update(AppSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // If the file cannot be read, the vault fields fall back to this process's values rather
        // than defaults, so a failed read does not wipe them.
        bool read = AppSettings.TryLoad(_path, out AppSettings fromDisk);
        AppSettings next = settings with
        {
            Vault = read ? fromDisk.Vault : _current.Vault,
            AccountVaults = read ? fromDisk.AccountVaults : _current.AccountVaults,
            // The agreement the file holds wins when it holds one, so an answer given
            // since startup is not reversed.
            TermsAgreed = (read ? fromDisk.TermsAgreed : null) ?? _current.TermsAgreed,
            // The window's place is this window's to keep.
            Window = _current.Window
        };
        // Current takes the merged values before the save, so it reflects them even when Save
        // fails.
        _current = next;
        bool saved = AppSettings.Save(_path, _current);
        // Changed fires whether or not the save succeeded.
        Changed?.Invoke(this, EventArgs.Empty);
        return saved;
    }

    /// <summary>Keep this window's place, merging it into the file whatever the CLI and a notice changed there since startup.</summary>
    /// <param name="window">The settled width, height, and tile size of this window.</param>
    internal void KeepWindow(WindowLayout window)
    {
        ArgumentNullException.ThrowIfNull(window);
        // Nothing is written when the layout equals the one already held.
        if (window != _current.Window)
        {
            Record(settings => settings with { Window = window });
        }
    }

    /// <summary>
    /// The agreement as the settings file carries it now, so an agreement another app
    /// wrote earlier in this session is seen, which a startup snapshot would miss.
    /// </summary>
    internal AppSettings ReadAgreement()
    {
        // Only a non-null agreement that differs from the held one is taken; a file without an
        // agreement never clears this process's, and nothing is saved here.
        if (AppSettings.TryLoad(_path, out AppSettings fromDisk) &&
            fromDisk.TermsAgreed is { } agreed && agreed != _current.TermsAgreed)
        {
            _current = _current with { TermsAgreed = agreed };
        }
        return _current;
    }

    /// <summary>
    /// Write one change against what the file holds now, applying it to this process too:
    /// each write names its own field.
    /// </summary>
    /// <param name="change">The one new value, applied to what the file holds now and to this process.</param>
    internal bool Record(Func<AppSettings, AppSettings> change)
    {
        ArgumentNullException.ThrowIfNull(change);
        // Memory changes first and unconditionally. For example, if the file cannot be read,
        // Current holds the new value, false is returned, and the disk is left unchanged.
        _current = change(_current);
        // Applying the same function to the freshly read file leaves every other field as the file
        // has it, so each write touches only its own field.
        return AppSettings.TryLoad(_path, out AppSettings fromDisk) &&
            AppSettings.Save(_path, change(fromDisk));
    }
}
