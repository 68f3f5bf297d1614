/*
 * Builds each section's page and the navigation rail's panel and items in code, and checks whether
 * any navigation surface is showing. Each page helper returns a new view on every call. RailItem
 * assembles a 36x36 panel whose icon, agent status dot and count badge all bind to properties of
 * the item's data context. ShowsNavigation searches a view's visual descendants for a visible navigation
 * control.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using Qualelia.App.Controls;

namespace Qualelia.App.Views;

internal sealed partial class ShellView : UserControl
{
    /// <summary>
    /// True only when some descendant named SidebarNew, Nav or RailNav is effectively visible,
    /// meaning it and all its ancestors are visible; a named control under a hidden parent does not
    /// count.
    /// </summary>
    internal static bool ShowsNavigation(Avalonia.Visual view) =>
        view.GetVisualDescendants().OfType<Control>()
            .Any(c => c.Name is "SidebarNew" or "Nav" or "RailNav" && c.IsEffectivelyVisible);

    /// <summary>Content built by the view's templates: section pages, the rail panel and rail items.</summary>
    private static class Templates
    {
        public static Control EntriesPage() => new EntriesView();

        public static Control EnvSetsPage() => new EnvSetsView();

        public static Control TrashPage() => new TrashView();

        public static Control LogPage() => new LogView();

        public static Control SettingsPage() => new SettingsView();

        public static Control AgentActivityPage() => new AgentActivityView();

        public static Control SharingPage() => new SharingView();

        public static Control ScopedTokensPage() => new ScopedTokensView();

        public static Control DiagnosticsPage() => new DiagnosticsView();

        public static Control RecommendationsPage() => new RecommendationsView();

        public static Control LockedVaultPage() => new LockedVaultView();

        public static Panel RailItemsPanel() => new RailPanel();

        public static Control RailItem()
        {
            var root = new Panel { Width = 36, Height = 36 };
            // Each item gets its own name scope, so every rail item can register the same two
            // names without clashing.
            var scope = new NameScope();
            NameScope.SetNameScope(root, scope);

            var icon = new KpIcon
            {
                Size = 20,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            icon.Bind(KpIcon.IconProperty, new Binding("Icon"));
            root.Children.Add(icon);

            var agentsDot = new Border
            {
                Name = "RailAgentsDot",
                Margin = new Thickness(0, 6, 6, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
            };
            // Registering in the item's scope makes the dot findable by name within this item.
            scope.Register("RailAgentsDot", agentsDot);
            agentsDot.Classes.Add("dot");
            // DotDanger drives both the danger and refusing classes, so an alert adds both at
            // once, while DotLive and DotStopped each switch on one class.
            agentsDot.BindClass("ok", new Binding("DotLive"), null);
            agentsDot.BindClass("danger", new Binding("DotDanger"), null);
            agentsDot.BindClass("refusing", new Binding("DotDanger"), null);
            agentsDot.BindClass("stopped", new Binding("DotStopped"), null);
            agentsDot.Bind(Visual.IsVisibleProperty, new Binding("HasDot"));
            root.Children.Add(agentsDot);

            var badge = new Border
            {
                Name = "RailBadge",
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 2, 2, 0),
            };
            scope.Register("RailBadge", badge);
            badge.Classes.Add("badge");
            // Visibility follows HasBadge alone; Count does not affect whether the badge
            // shows.
            badge.Bind(Visual.IsVisibleProperty, new Binding("HasBadge"));

            var badgeText = new TextBlock();
            badgeText.Bind(TextBlock.TextProperty, new Binding("Count"));
            badge.Child = badgeText;
            root.Children.Add(badge);

            return root;
        }
    }
}
