/*
 * Joins the security page's pieces into one view: InitializeComponent builds the page of .Layout, and
 * the builders it names hand each list its panel and row, from the pieces beside this file (.ConflictedCopies,
 * .LostTags, .Reminders, .g password rows) or, for the rows no
 * piece builds in plain code (keys in notes, reminders, other vaults), here.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Qualelia.App.Controls;
using Qualelia.App.Resources;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class RecommendationsView
{
    private void InitializeComponent() => BuildLayout();

    private static Panel BuildConflictedCopiesPanel() => new GroupedRows();

    private static Control BuildConflictedCopyRow(ConflictedCopyRow row, INameScope names) => CreateConflictedCopyRow(names);

    private static Panel BuildRecommendationsPanel() => new GroupedRows();

    private static Panel BuildLostTagsPanel() => new GroupedRows();

    private static Control BuildLostTagRow(LostTagRow row, INameScope names) => BuildLostTagRow();

    /// <summary>One tag the restore form adds back.</summary>
    private static Control BuildRestoreValueItem()
    {
        var value = new TextBlock { Classes = { "mono", "size-13" } };
        value.Bind(TextBlock.TextProperty, new Binding());
        return value;
    }

    private static Panel BuildPasswordGroupsPanel() => CreateSpacedPanel();

    private static Panel BuildReminderGroupsPanel() => CreateSpacedPanel();

    private Control BuildReminderGroup(ReminderGroup group, INameScope names) => CreateReminderSection();

    /// <summary>One problem's heading, its reason as the tooltip, and its rows (.g's password row).</summary>
    private static Control BuildPasswordGroup(PasswordGroup group, INameScope names)
    {
        var heading = new TextBlock { Classes = { "section-heading" } };
        AutomationProperties.SetHeadingLevel(heading, 3);
        heading.Bind(TextBlock.TextProperty, new Binding("Title"));
        heading.Bind(ToolTip.TipProperty, new Binding("Description"));
        var rows = new ItemsControl
        {
            ItemsPanel = new Avalonia.Controls.Templates.FuncTemplate<Panel?>(() => new GroupedRows()),
            ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<PasswordRow>((_, _) => (Control)RowTemplates.BuildPasswordRow(null!)),
        };
        rows.Bind(ItemsControl.ItemsSourceProperty, new Binding("Rows"));
        return new StackPanel { Classes = { "section" }, Children = { heading, new Border { Classes = { "group" }, Child = rows } } };
    }

    /// <summary>A key found in notes: its check box for the bulk move, the field it would become, and Move / Dismiss / Review again.</summary>
    private static Control BuildRecommendationRow(RecommendationRow row, INameScope names)
    {
        var select = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
        select.Bind(ToggleButtonChecked, new Binding("IsSelected"));
        select.Bind(InputElement.IsEnabledProperty, new Binding("NeedsReview"));
        select.Bind(AutomationProperties.NameProperty, new Binding("Name"));
        var name = new TextBlock { Classes = { "mono", "size-13" }, VerticalAlignment = VerticalAlignment.Center };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        var caption = new TextBlock { Classes = { "caption" }, VerticalAlignment = VerticalAlignment.Center };
        caption.Bind(TextBlock.TextProperty, new Binding("Caption"));
        var text = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { select, name, caption } };
        var actions = Actions(
            Act(Strings.MoveToFields, "NeedsReview", "MoveCommand", "sm"),
            Act(Strings.Dismiss, "NeedsReview", "DismissCommand", "sm", "ghost", "on-point"),
            Act(Strings.ReviewAgain, "IsDismissed", "ReviewAgainCommand", "sm", "ghost"));
        return OpensItem(text, actions);
    }

    /// <summary>A reminder: the item and when, with its page (a new key or password) and Dismiss / Review again.</summary>
    private static Control CreateReminderRow()
    {
        var title = new TextBlock { Classes = { "row-title" }, TextTrimming = TextTrimming.CharacterEllipsis };
        title.Bind(TextBlock.TextProperty, new Binding("Entry"));
        var detail = new TextBlock { Classes = { "caption" } };
        detail.Bind(TextBlock.TextProperty, new Binding("Detail"));
        detail.Bind(Visual.IsVisibleProperty, new Binding("HasDetail"));
        var text = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center, Children = { title, detail } };
        var page = Act(null, "HasPage", "OpenPageCommand", "sm");
        page.Bind(ContentControl.ContentProperty, new Binding("PageLabel"));
        page.Bind(AutomationProperties.NameProperty, new Binding("PageDescription"));
        var actions = Actions(page,
            Act(Strings.Dismiss, "NeedsReview", "DismissCommand", "sm", "ghost", "on-point"),
            Act(Strings.ReviewAgain, "IsDismissed", "ReviewAgainCommand", "sm", "ghost"));
        return OpensItem(text, actions);
    }

    /// <summary>Another open vault's checks, under its name.</summary>
    private static Control BuildOtherVaultCheck(RecommendationsViewModel vault, INameScope names)
    {
        var title = new TextBlock { Classes = { "dialog-title" } };
        title.Bind(TextBlock.TextProperty, new Binding("VaultTitle"));
        return title;
    }

    private static readonly AvaloniaProperty ToggleButtonChecked = Avalonia.Controls.Primitives.ToggleButton.IsCheckedProperty;

    private static Button Act(string? content, string isVisiblePath, string commandPath, params string[] classes)
    {
        var button = new Button { Content = content };
        button.Classes.AddRange(classes);
        button.Bind(Visual.IsVisibleProperty, new Binding(isVisiblePath));
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }

    private static StackPanel Actions(params Control[] buttons)
    {
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
        actions.Children.AddRange(buttons);
        Grid.SetColumn(actions, 1);
        return actions;
    }

    /// <summary>A wide row whose grid opens the item on a tap (the view's handler), its actions on the right.</summary>
    private static FieldRow OpensItem(Control main, Control actions)
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 12,
            Background = new ImmutableSolidColorBrush(Colors.Transparent),
            Classes = { "opens-item" },
            Children = { main, actions },
        };
        grid.Bind(AutomationProperties.NameProperty, new Binding("Description"));
        return new FieldRow { Classes = { "wide" }, Content = grid };
    }
}
