/*
 * The shell over several vaults at once: once Serve hands it the window's vault set, locking locks
 * every vault of the set, the title names whichever is open, and the set's changes (a vault opened,
 * locked, added or closed) refresh the shell as the window's own session does. A terminal's edit the
 * window's vault allowed and saved reads the open Environments page, the items and their counts again.
 */
using Qualelia.App.Notifications;
using Qualelia.App.Session;

namespace Qualelia.App.ViewModels;

internal sealed partial class ShellViewModel
{
    /// <summary>The vaults open in this window, once served.</summary>
    internal OpenVaults? Vaults { get; private set; }

    /// <summary>Follows <paramref name="vaults"/>, the set the window's own session belongs to.</summary>
    internal void Serve(OpenVaults vaults)
    {
        ArgumentNullException.ThrowIfNull(vaults);
        Leaving();
        Vaults = vaults;
        vaults.Opened += OnVaultsChanged;
        vaults.Locked += OnVaultsLocked;
        vaults.PlacesChanged += OnVaultsChanged;
        vaults.InView.Authority.TerminalEdited += OnTerminalEdited;
        UiThread.Post(Refresh);
    }

    /// <summary>Raised on the pipe's thread: posted to the UI thread, where the page, the list and the counts follow as after a merge.</summary>
    private void OnTerminalEdited(object? sender, Qualelia.Core.Editing.EditDone e) => UiThread.Post(() =>
    {
        (Content as EnvSetsViewModel)?.Refresh();
        Items.RefreshChanged();
    });

    partial void LockingAll(ref Task? locking) => locking = Vaults?.LockAllAsync(VaultLockReason.Manual);

    partial void Naming(ref string? named) =>
        named ??= Vaults?.Unlocked.Select(vault => OpenVaults.NameShown(vault.Session)).FirstOrDefault(name => name is not null);

    partial void Leaving()
    {
        if (Vaults is not { } vaults)
            return;
        vaults.Opened -= OnVaultsChanged;
        vaults.Locked -= OnVaultsLocked;
        vaults.PlacesChanged -= OnVaultsChanged;
        vaults.InView.Authority.TerminalEdited -= OnTerminalEdited;
    }
}
