/*
 * Builds parts of the agent activity view in code: a menu-item theme for filter choices, the
 * check-mark icon that theme uses, and the layout for each activity row. The theme and the row
 * reach past their own data context through ancestor bindings, to the view for the filter's select
 * command and to the enclosing ItemsControl for the prompt command.
 */
using Avalonia;
using Qualelia.App.ViewModels;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Qualelia.App.Controls;
using Qualelia.App.Resources;

namespace Qualelia.App.Views;

internal sealed partial class AgentActivityView : UserControl
{
    private ControlTheme CreateFilterMenuItemTheme()
    {
        var theme = new ControlTheme(typeof(MenuItem))
        {
            BasedOn = this.FindResource(typeof(MenuItem)) as ControlTheme
        };
        theme.Add(new Setter(MenuItem.HeaderProperty, new Binding("Label")));
        theme.Add(new Setter(AutomationProperties.NameProperty, new Binding("Label")));
        // Each item's DataContext is a filter option, so the command is read from the view's
        // DataContext. FallbackValue null leaves the item without a command when the path cannot
        // resolve.
        theme.Add(new Setter(MenuItem.CommandProperty, new Binding("DataContext.Filter.Selection.SelectCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(AgentActivityView) },
            FallbackValue = null
        }));
        // An empty binding passes the option object itself to the select command.
        theme.Add(new Setter(MenuItem.CommandParameterProperty, new Binding()));
        // FuncTemplate builds a new icon for each item, because one control instance cannot be
        // shown in several items at once.
        theme.Add(new Setter(MenuItem.IconProperty, new FuncTemplate<Control>(CreateCheckIcon)));
        return theme;
    }

    private static Control CreateCheckIcon()
    {
        var icon = new KpIcon();
        // Template priority lets styles and local values override these defaults.
        icon.SetValue(KpIcon.IconProperty, "check", BindingPriority.Template);
        icon.SetValue(KpIcon.SizeProperty, 14d, BindingPriority.Template);
        // Only the option whose IsSelected is true shows its check mark.
        icon.Bind(Visual.IsVisibleProperty, new Binding("IsSelected"));
        return icon;
    }

    private static Control CreateActivityRow(INameScope nameScope)
    {
        var row = new Border();
        row.Classes.Add("group");
        row.Classes.Add("padded");

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
            ColumnSpacing = 8
        };
        row.Child = grid;

        var clock = new KpIcon
        {
            Icon = "clock",
            Size = 14,
            VerticalAlignment = VerticalAlignment.Center
        };
        // A resource observable updates the colour whenever the KpTextMuted resource changes.
        clock.Bind(KpIcon.ForegroundProperty, clock.GetResourceObservable("KpTextMuted"));
        grid.Children.Add(clock);

        var summary = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(summary, 1);
        summary.Classes.Add("size-13");
        summary.Bind(TextBlock.TextProperty, new Binding("Summary"));
        summary.Bind(ToolTip.TipProperty, new Binding("Summary"));
        grid.Children.Add(summary);

        var time = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(time, 2);
        time.Classes.Add("size-13");
        time.Classes.Add("secondary");
        time.Bind(TextBlock.TextProperty, new Binding("TimeText"));
        grid.Children.Add(time);

        var showPrompt = new Button
        {
            Name = "ShowPrompt",
            Content = Strings.ShowPrompt,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(showPrompt, 3);
        // Registering the button in the given scope lets it be looked up as "ShowPrompt" within
        // this row.
        nameScope.Register("ShowPrompt", showPrompt);
        showPrompt.Classes.Add("sm");
        // The row's DataContext is a single entry, so the command comes from the ItemsControl's
        // DataContext.
        showPrompt.Bind(Button.CommandProperty, new Binding("DataContext.ShowPromptCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
        });
        // StringFormat places the agent name into the localized text, which becomes the button's
        // automation name.
        showPrompt.Bind(AutomationProperties.NameProperty, new Binding("AgentName")
        {
            StringFormat = Strings.ShowThePromptFromValue
        });
        grid.Children.Add(showPrompt);

        return row;
    }
}
