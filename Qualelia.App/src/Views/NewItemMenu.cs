/*
 * Fills a MenuFlyout with the add-new entries once its OffersTemplates attached property turns
 * true, then refreshes them each time it opens. Build creates the fixed items, and Point, run on
 * Opening, wires them to the ShellViewModel that is the target's data context. The two agree only
 * through the item names "NewItemHeading" and "MoreTemplates"; any other MenuItem is treated as a
 * template entry.
 */
using System.Linq;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Qualelia.App.Controls;
using Qualelia.App.Resources;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

/// <summary>
/// The "+ add" button's menu, built in code-behind: a heading, one entry per
/// common template, and an entry that leads to the remaining templates.
/// </summary>
internal static class NewItemMenu
{
    public static readonly AttachedProperty<bool> OffersTemplatesProperty;

    static NewItemMenu()
    {
        OffersTemplatesProperty =
            AvaloniaProperty.RegisterAttached<MenuFlyout, bool>(
                "OffersTemplates", typeof(NewItemMenu));

        OffersTemplatesProperty.Changed.AddClassHandler<MenuFlyout>((menu, change) =>
        {
            // Only a change to true acts; setting it back to false leaves the items and the
            // Opening handler in place.
            if (change.NewValue is true)
            {
                Build(menu);
                // Point runs at every opening, so the heading and commands follow whichever shell
                // the target has at that moment.
                menu.Opening += (_, _) => Point(menu);
            }
        });
    }

    public static bool GetOffersTemplates(MenuFlyout menu) =>
        menu.GetValue(OffersTemplatesProperty);

    public static void SetOffersTemplates(MenuFlyout menu, bool value) =>
        menu.SetValue(OffersTemplatesProperty, value);

    private static void Build(MenuFlyout menu)
    {
        menu.Items.Clear();

        // The heading text is filled in by Point.
        menu.Items.Add(new MenuItem
        {
            Name = "NewItemHeading",
            IsEnabled = false,
        });

        foreach (var choice in TemplateChoice.Common)
        {
            var item = new MenuItem
            {
                Header = choice.MenuLabel,
                Icon = new KpIcon { Icon = choice.Icon, Size = 14 },
                CommandParameter = choice.Template,
            };
            // Screen readers get Label, not the shown MenuLabel.
            AutomationProperties.SetName(item, choice.Label);
            menu.Items.Add(item);
        }

        menu.Items.Add(new Separator());

        menu.Items.Add(new MenuItem
        {
            Name = "MoreTemplates",
            Header = Strings.MoreTemplatesLabel,
            Icon = new KpIcon { Icon = "ellipsis", Size = 14 },
        });
    }

    /// <summary>
    /// Done when the menu opens: the heading and commands come from the shell
    /// that is the data context of the menu's target.
    /// </summary>
    private static void Point(MenuFlyout menu)
    {
        // With no target or another data context, the items keep their earlier header and
        // commands, or none before the first successful opening.
        if (menu.Target?.DataContext is not ShellViewModel shell)
        {
            return;
        }

        // OfType skips the Separator.
        foreach (var item in menu.Items.OfType<MenuItem>())
        {
            switch (item.Name)
            {
                case "NewItemHeading":
                    item.Header = shell.NewItemHeading;
                    break;
                case "MoreTemplates":
                    item.Command = shell.NewItemCommand;
                    break;
                default:
                    // Template entries land here and run NewItemOfKindCommand with their Template
                    // as parameter.
                    item.Command = shell.NewItemOfKindCommand;
                    break;
            }
        }
    }
}
