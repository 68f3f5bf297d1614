/*
 * Builds in code the control tree for one set's section: a header row with the set's name, an
 * approval badge and an add button, then a bordered group holding an empty-state caption and the
 * member list. Every binding is a relative path, so values resolve against whatever DataContext
 * the returned root inherits once it is attached. Each member row comes from BuildMemberItem with
 * the same service provider.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media.Immutable;
using Qualelia.App.Controls;
using Qualelia.App.Resources;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class EnvSetsView : UserControl
{
    private partial class PageTemplates
    {
        /// <summary>
        /// Each call creates a new tree, so every set shown gets its own controls.
        /// </summary>
        public static object BuildStageSection(IServiceProvider serviceProvider)
        {
            var root = new StackPanel { Spacing = 6.0 };

            // The star column takes the remaining width for the title, and the Auto column sizes
            // to the button so the button stays at the right edge.
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(14.0, 0.0, 0.0, 0.0)
            };
            root.Children.Add(header);

            var titlePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6.0,
                VerticalAlignment = VerticalAlignment.Center
            };
            header.Children.Add(titlePanel);

            var heading = new TextBlock { Margin = new Thickness(0.0, 0.0, 0.0, 0.0) };
            heading.Classes.Add("section-heading");
            heading.Bind(TextBlock.TextProperty, new Binding("Name"));
            titlePanel.Children.Add(heading);

            var approvalBadge = new Border
            {
                Background = new ImmutableSolidColorBrush(16777215u)
            };
            // The badge appears only while RequiresApproval is true, and its tooltip and
            // automation name use the same string, so hover text and screen-reader text match.
            approvalBadge.Bind(Visual.IsVisibleProperty, new Binding("RequiresApproval"));
            ToolTip.SetTip(approvalBadge, Strings.ApprovalRequired);
            AutomationProperties.SetName(approvalBadge, Strings.ApprovalRequired);
            titlePanel.Children.Add(approvalBadge);

            var approvalIcon = new KpIcon
            {
                Icon = "shield-check",
                Size = 14.0
            };
            // A resource observable updates the icon colour whenever the KpTextSecondary resource
            // changes, for example after a theme switch, which a one-time lookup would not do.
            approvalIcon.Bind(KpIcon.ForegroundProperty, approvalIcon.GetResourceObservable("KpTextSecondary"));
            approvalBadge.Child = approvalIcon;

            var addButton = new Button();
            // Column 1 is the Auto column declared above.
            Grid.SetColumn(addButton, 1);
            addButton.Classes.Add("ghost");
            addButton.Classes.Add("sm");
            addButton.Bind(Button.CommandProperty, new Binding("AddItemCommand"));
            ToolTip.SetTip(addButton, Strings.TagAnItemFromYourVaultIntoX85a64e);
            // The accessible name is bound per set, while the tooltip text stays fixed.
            addButton.Bind(AutomationProperties.NameProperty, new Binding("AddItemLabel"));
            header.Children.Add(addButton);

            var addContent = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6.0
            };
            addContent.Children.Add(new KpIcon
            {
                Icon = "plus",
                Size = 14.0
            });
            addContent.Children.Add(new TextBlock { Text = Strings.AddItem });
            addButton.Content = addContent;

            var group = new Border();
            group.Classes.Add("group");
            root.Children.Add(group);

            var groupPanel = new StackPanel();
            group.Child = groupPanel;

            var emptyCaption = new TextBlock { Margin = new Thickness(14.0, 10.0, 14.0, 10.0) };
            emptyCaption.Classes.Add("caption");
            // The leading "!" negates the value, so the caption shows exactly when HasMembers is
            // false.
            emptyCaption.Bind(Visual.IsVisibleProperty, new Binding("!HasMembers"));
            emptyCaption.Bind(TextBlock.TextProperty, new Binding("EmptyText"));
            groupPanel.Children.Add(emptyCaption);

            var members = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<EnvMemberRow>((_, _) => (Control)BuildMemberItem(serviceProvider))
            };
            members.Bind(ItemsControl.ItemsSourceProperty, new Binding("Members"));
            groupPanel.Children.Add(members);

            return root;
        }
    }
}
