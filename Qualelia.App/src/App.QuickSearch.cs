/*
 * The quick search from anywhere on the desktop: on Linux the X11 chord (QUALELIA_SEARCH_SHORTCUT,
 * e.g. "Ctrl+Alt+K", else the settings' chord, else Ctrl+Shift+Space) opens a QuickSearchWindow over the vault shown,
 * searching through its own EntriesViewModel and copying through the shell's clipboard countdown.
 * Enter copies the password and closes it; Ctrl+Enter shows the item in the main window.
 */
using Qualelia.App.GlobalShortcuts;
using Qualelia.App.ViewModels;
using Qualelia.App.Views;

namespace Qualelia.App;

public partial class App
{
    private IGlobalShortcut? _searchShortcut;
    private QuickSearchWindow? _quickSearch;

    /// <summary>Claims the chord and opens the quick search when it is struck.</summary>
    partial void QuickSearching(MainWindow window, ShellViewModel shell)
    {
        if (!OperatingSystem.IsLinux())
            return;
        _searchShortcut = X11GlobalShortcut.Open();
        var chord = GlobalChord.Parse(Environment.GetEnvironmentVariable("QUALELIA_SEARCH_SHORTCUT"))
            ?? GlobalChord.Parse(shell.Preferences?.Current.SearchShortcut) ?? GlobalChord.Default;
        if (_searchShortcut.TryRegister(chord))
            _searchShortcut.Pressed += (_, _) =>
            {
                // The settings may send the chord to the main window's items instead.
                if (shell.Preferences?.Current.SearchOpens == Qualelia.Core.Settings.SearchOpens.Window)
                {
                    shell.Current = Navigation.Destinations.Of(Navigation.DestinationKind.Entries);
                    window.Activate();
                }
                else
                    OpenQuickSearch(window, shell);
            };
    }

    /// <summary>Opens the quick search, or brings the open one forward; nothing while the vault is locked.</summary>
    internal void OpenQuickSearch(MainWindow window, ShellViewModel shell)
    {
        if (_quickSearch is { IsVisible: true } open)
        {
            open.Activate();
            return;
        }
        if (!shell.Shown.IsUnlocked)
            return;
        QuickSearchWindow? shown = null;
        var model = new QuickSearchViewModel(new EntriesViewModel(shell.Shown, shell.Clipboard, shell.Shown.Clock), shell.Clipboard,
            _ => shell.VaultName ?? string.Empty, () => shown?.Close(),
            (item, _) =>
            {
                shown?.Close();
                shell.Current = Navigation.Destinations.Of(Navigation.DestinationKind.Entries);
                // The list's own search would hide the item.
                shell.Items.Search = string.Empty;
                shell.Items.Refresh();
                shell.Items.Selected = shell.Items.Rows.FirstOrDefault(row => row.Is(item));
                window.Activate();
            });
        shown = new QuickSearchWindow(model);
        shown.Closed += (_, _) => model.Dispose();
        _quickSearch = shown;
        shown.Show();
    }
}
