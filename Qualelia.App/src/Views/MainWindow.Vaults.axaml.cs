/*
 * The main window over several vaults at once: once Serve hands it the set, the shell stays while
 * any vault of the set is open, and another vault opens beside the others (its locked page in the
 * shell); the menu's commands reach the set too.
 */
using Qualelia.App.Notifications;
using Qualelia.App.Session;

namespace Qualelia.App.Views;

public partial class MainWindow
{
    private OpenVaults? _vaults;

    /// <summary>Follows the vault set the window's session belongs to; the menu's commands, built
    /// once by Join, ask for the set as they run (their host's Vaults reads _vaults).</summary>
    internal void Serve(OpenVaults vaults)
    {
        _vaults = vaults;
        vaults.Opened += (_, _) => UiThread.Post(ShowScreen);
        vaults.Locked += (_, _) => UiThread.Post(ShowScreen);
        ShowScreen();
    }

    partial void AnyOfTheSet(ref bool any) => any |= _vaults?.Unlocked.Count > 0;

    partial void OpeningBeside(string path, ref bool served)
    {
        if (_vaults is null || _shell is null || !AnyUnlocked)
            return;
        served = _shell.Show(_vaults.Add(path).Session);
    }
}
