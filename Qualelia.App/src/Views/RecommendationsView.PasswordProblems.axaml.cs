/*
 * Loads the view's markup, then makes a pointer press on the PasswordProblem heading broadcast an
 * AppCommandMessage carrying AppCommand.CXP through the default weak-reference messenger. Static
 * builders create controls in code: wrapped text bound to its data context, a stack panel with
 * 20-unit spacing, and a section whose heading shows Title with Description as a tooltip above a
 * bordered list of Rows.
 */
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Messaging;
using Qualelia.App.Controls;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class RecommendationsView : UserControl
{

    public RecommendationsView()
    {
        // Loading comes first so PasswordProblem refers to a loaded control when the handler is
        // attached.
        AvaloniaXamlLoader.Load(this);

        PasswordProblem.PointerPressed += (_, _) =>
            WeakReferenceMessenger.Default.Send(new AppCommandMessage(AppCommand.CXP));
    }

    private static Control BuildWrappedText()
    {
        var text = new TextBlock();
        // An empty Binding binds to the data context itself.
        text.Bind(TextBlock.TextProperty, new Binding());
        text.TextWrapping = TextWrapping.Wrap;
        return text;
    }

    private static Control BuildSpacedPanel()
    {
        var panel = new StackPanel();
        // Template priority lets a local value set later still override the spacing.
        panel.SetValue(StackPanel.SpacingProperty, 20d, BindingPriority.Template);
        return panel;
    }

    private static Control BuildPasswordProblemSection(INameScope nameScope)
    {
        var section = new StackPanel();
        section.Classes.Add("section");

        var heading = new TextBlock { Name = "PasswordProblem" };
        section.Children.Add(heading);
        // Registering the heading makes it findable as PasswordProblem within the supplied name
        // scope.
        nameScope.Register("PasswordProblem", heading);
        heading.Classes.Add("section-heading");
        AutomationProperties.SetHeadingLevel(heading, 3);
        heading.Bind(TextBlock.TextProperty, new Binding("Title"));
        heading.Bind(ToolTip.TipProperty, new Binding("Description"));

        var group = new Border();
        section.Children.Add(group);
        group.Classes.Add("group");

        var rows = new ItemsControl();
        group.Child = rows;
        rows.Bind(ItemsControl.ItemsSourceProperty, new Binding("Rows"));
        // Items are arranged by a GroupedRows panel, and each PasswordRow gets a control from
        // BuildPasswordRow.
        rows.ItemsPanel = new FuncTemplate<Panel>(BuildGroupedRowsPanel);
        rows.ItemTemplate = new FuncDataTemplate<PasswordRow>((_, _) => BuildPasswordRow());
        return section;
    }

    private static Panel BuildGroupedRowsPanel() => new GroupedRows();
}
