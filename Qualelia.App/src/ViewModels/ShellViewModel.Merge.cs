/*
 * Another program saved the open vault's file (VaultFileWatch saw it): the shell merges that save
 * into the open vault, saves the result over the file, and says in its notice what the merge settled
 * or why it was refused (MergeNotice). A merge with nothing to do says nothing.
 */
using Qualelia.App.Notifications;
using Qualelia.App.Session;

namespace Qualelia.App.ViewModels;

internal sealed partial class ShellViewModel
{
    private readonly Lock _merging = new();

    /// <summary>The last merge with another program's save, once there has been one.</summary>
    internal MergeResult? LastMerge { get; private set; }

    private void OnChangedOutside(object? sender, EventArgs e) => _ = AppVaultSession.OnItsOwnThread(() => MergeOutside());

    /// <summary>Merges the file as another program left it into the open vault and saves; null when no vault is open.</summary>
    internal MergeResult? MergeOutside()
    {
        using (_merging.EnterScope())
        {
            if (Session.VaultPath is not { } path
                || Session.WriteWhole((vault, _) => vault.MergeConflictedCopy(path, true)).Value is not { } save)
                return null;
            var merged = new MergeResult(save.Outcome, save.Reason, save.Report, [], save.Recorded, Session.Clock.GetUtcNow())
            {
                LeftBehind = save.LeftBehind,
                Unflushed = save.Unflushed,
            };
            var vault = Path.GetFileNameWithoutExtension(path);
            UiThread.Post(() =>
            {
                LastMerge = merged;
                if (merged.Merged)
                    ItemsChanged(MergeNotice.Saved(vault, merged));
                else if (merged.Refused)
                    Notice = MergeNotice.Refused(merged);
                Refresh();
            });
            return merged;
        }
    }
}
