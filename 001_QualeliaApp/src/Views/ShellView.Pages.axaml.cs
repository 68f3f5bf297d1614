/*
 * The shell's page area for the pages that are in: the items screen for an EntriesViewModel and
 * the trash for a TrashViewModel, the security page for a RecommendationsViewModel, the Environments page
 * for an EnvSetsViewModel, the unlock form of a locked vault of the set for a LockedVaultViewModel, the
 * settings for a SettingsViewModel, diagnostics for a DiagnosticsViewModel, the activity log for a
 * LogViewModel, the share links for a SharingViewModel, the scoped tokens for a ScopedTokensViewModel, the agents for an AgentActivityViewModel;
 * any other content leaves the area empty under its heading.
 */
using Avalonia.Controls;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class ShellView
{
    partial void ShowPage(object? content)
    {
        var page = this.FindControl<ContentControl>("Page");
        if (page is null)
            return;
        if (content is EntriesViewModel items)
            items.Refresh();
        page.Content = content switch
        {
            EntriesViewModel => new EntriesView { DataContext = content },
            TrashViewModel => new TrashView { DataContext = content },
            RecommendationsViewModel => new RecommendationsView { DataContext = content },
            EnvSetsViewModel => new EnvSetsView { DataContext = content },
            LockedVaultViewModel => new LockedVaultView { DataContext = content },
            SettingsViewModel => new SettingsView { DataContext = content },
            DiagnosticsViewModel => new DiagnosticsView { DataContext = content },
            LogViewModel => new LogView { DataContext = content },
            ScopedTokensViewModel => new ScopedTokensView { DataContext = content },
            SharingViewModel => new SharingView { DataContext = content },
            AgentActivityViewModel => new AgentActivityView { DataContext = content },
            _ => null,
        };
    }
}
