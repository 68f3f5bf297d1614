/*
 * The shell's page area for the pages that are in: the items screen for an EntriesViewModel and
 * the trash for a TrashViewModel, the security page for a RecommendationsViewModel, the Environments page
 * for an EnvSetsViewModel, the unlock form of a locked vault of the set for a LockedVaultViewModel, the
 * settings for a SettingsViewModel, diagnostics for a DiagnosticsViewModel, the activity log for a
 * LogViewModel, the share links for a SharingViewModel, the scoped tokens for a ScopedTokensViewModel, the agents for an AgentActivityViewModel;
 * any other content leaves the area empty under its heading. Each page comes from the view's templates
 * (ShellView.Templates.axaml.cs), and so do the rail's panel and its places.
 */
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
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
            EntriesViewModel => Templates.EntriesPage(),
            TrashViewModel => Templates.TrashPage(),
            RecommendationsViewModel => Templates.RecommendationsPage(),
            EnvSetsViewModel => Templates.EnvSetsPage(),
            LockedVaultViewModel => Templates.LockedVaultPage(),
            SettingsViewModel => Templates.SettingsPage(),
            DiagnosticsViewModel => Templates.DiagnosticsPage(),
            LogViewModel => Templates.LogPage(),
            ScopedTokensViewModel => Templates.ScopedTokensPage(),
            SharingViewModel => Templates.SharingPage(),
            AgentActivityViewModel => Templates.AgentActivityPage(),
            _ => null,
        };
        if (page.Content is Control control)
            control.DataContext = content;
    }

    /// <summary>The rail's places stack in its own panel, each drawn by the rail item template with its tip and its spoken name.</summary>
    private void UseRailTemplates()
    {
        var rail = this.FindControl<ListBox>("RailNav")!;
        rail.ItemsPanel = new FuncTemplate<Panel?>(Templates.RailItemsPanel);
        rail.ItemTemplate = new FuncDataTemplate<NavItem>((_, _) =>
        {
            var item = Templates.RailItem();
            item.Bind(ToolTip.TipProperty, new Binding(nameof(NavItem.RailTip)));
            item.Bind(AutomationProperties.NameProperty, new Binding(nameof(NavItem.RailName)));
            return item;
        });
    }
}
