/*
 * Builds the reminder section in code: a level-3 heading bound to Heading, with
 * Reason as its tooltip, above a bordered list bound to Rows. A GroupedRows
 * panel lays out the rows, and each ReminderRow item is shown by a row from CreateReminderRow.
 */
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Qualelia.App.Controls;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class RecommendationsView : UserControl
{
    private static StackPanel CreateSpacedPanel() => new StackPanel { Spacing = 20 };

    private StackPanel CreateReminderSection()
    {
        var section = new StackPanel();
        section.Classes.Add("section");

        var reason = new TextBlock();
        section.Children.Add(reason);
        reason.Name = "ReminderReason";
        // Registering by name lets name lookups in this view find the heading; if no name scope is
        // attached, the call is skipped.
        if (NameScope.GetNameScope(this) is { IsCompleted: false } names) names.Register("ReminderReason", reason);
        reason.Classes.Add("section-heading");
        AutomationProperties.SetHeadingLevel(reason, 3);
        reason.Bind(TextBlock.TextProperty, new Binding("Heading"));
        reason.Bind(ToolTip.TipProperty, new Binding("Reason"));

        var group = new Border();
        section.Children.Add(group);
        group.Classes.Add("group");

        var reminders = new ItemsControl();
        group.Child = reminders;
        reminders.Bind(ItemsControl.ItemsSourceProperty, new Binding("Rows"));
        reminders.ItemsPanel = new FuncTemplate<Panel?>(CreateReminderPanel);
        // Both template arguments are ignored; the row reaches its ReminderRow through the data
        // context that the items control assigns to it.
        reminders.ItemTemplate = new FuncDataTemplate<ReminderRow>((_, _) => CreateReminderRow());

        return section;
    }

    private static Panel CreateReminderPanel() => new GroupedRows();
}
