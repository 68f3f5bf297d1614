/*
 * The start's vault set: the window's session served beside every vault the account holds, each
 * with its authority answering agents, the notice for a knock on a locked vault, the window brought
 * forward when a paired browser asks to be shown qualelia, and the idle and minimize locks going to
 * the whole set.
 */
using Qualelia.App.Notifications;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.App.Views;

namespace Qualelia.App;

public partial class App
{
    private OpenVaults? _vaults;
    private LockedNotice? _locked;

    partial void Serving(MainWindow window, DesktopPreferences preferences, UnlockViewModel unlock, ShellViewModel shell)
    {
        var home = _session!.Home;
        _vaults = new OpenVaults(_session, () => new AppVaultSession(home, AppVaultSession.Clamp(preferences.IdleTimeout)),
            (set, session) => new AppAuthority(session, null, () => new WindowApprovalChannel(_crashes!.Unexpected) { Vault = OpenVaults.NameShown(session), Notices = RequestNotices },
                AppAuthority.RequestLock(session, UiThread.Post), _crashes!.Unexpected, set.Turns, () => set.KeysBesides(session), set.Pairings),
            preferences);
        // A paired browser's show (open, new login, unlock, passwords) brings the window forward.
        _vaults.Pairings.Show = (_, _, _) => UiThread.Post(() => Forward(window));
        _vaults.HoldAccount();
        _watched = _vaults;
        shell.Serve(_vaults);
        window.Serve(_vaults);
        _locked = new LockedNotice(_vaults, () => Forward(window), TimeProvider.System, reason => System.Diagnostics.Trace.WriteLine($"qualelia: a locked vault's endpoint is unreachable: {reason}"),
            _crashes!.Unexpected, _notifications);
        _locked.Watch(unlock);
    }

    /// <summary>Shows the window and brings it forward: a paired browser's show, the locked notice, the tray's Open.</summary>
    private static void Forward(MainWindow window)
    {
        window.Show();
        window.Activate();
    }

    partial void LockingSetMinimized(ref bool locked)
    {
        if (_vaults is null)
            return;
        _vaults.LockAll(VaultLockReason.Minimized);
        locked = true;
    }

    partial void QuitVaults()
    {
        _locked?.Dispose();
        // The set disposes each vault's authority and session on the sessions' own thread.
        _vaults?.QuitAsync().Wait(TimeSpan.FromSeconds(5));
    }
}
