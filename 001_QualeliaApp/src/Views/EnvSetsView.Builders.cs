/*
 * The builders the EnvSetsView skeleton (.2) calls that no piece supplied: a project row of the
 * list, the malformed-tag panel, row and suggestion, the paste row's theme and the included
 * styles, and the open project's detail (stages, variables, items, and its actions).
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Styling;
using Qualelia.App.Resources;
using Qualelia.App.ViewModels;
using Qualelia.Core;

namespace Qualelia.App.Views;

internal sealed partial class EnvSetsView
{
    /// <summary>The paste preview row's look: a plain Border theme the preview rows take.</summary>
    private static ControlTheme BuildPasteRowTheme() => new(typeof(Border));

    /// <summary>The styles this screen shares with the other list-and-detail screens (none of its own yet).</summary>
    private static Styles LoadIncludedStyles() => [];

    private static Control BuildEnvironmentRow()
    {
        var name = new TextBlock();
        name.Bind(TextBlock.TextProperty, new Binding(nameof(EnvListRow.Title)));
        var count = new TextBlock();
        count.Classes.Add("caption");
        count.Bind(TextBlock.TextProperty, new Binding(nameof(EnvListRow.Count)));
        var row = new DockPanel { LastChildFill = true };
        DockPanel.SetDock(count, Dock.Right);
        row.Children.Add(count);
        row.Children.Add(name);
        row.Bind(Avalonia.Automation.AutomationProperties.AutomationIdProperty, new Binding(nameof(EnvListRow.AutomationId)));
        return row;
    }

    private static Panel BuildTagProblemsPanel() => new StackPanel { Spacing = 6 };

    private static Control BuildTagProblemRow()
    {
        var sentence = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        sentence.Bind(TextBlock.TextProperty, new Binding(nameof(EnvTagProblemRow.Sentence)));
        var fix = new Button();
        fix.Classes.Add("sm");
        fix.Bind(ContentControl.ContentProperty, new Binding(nameof(EnvTagProblemRow.FixLabel)));
        fix.Bind(Button.CommandProperty, new Binding(nameof(EnvTagProblemRow.Change)));
        fix.Bind(IsVisibleProperty, new Binding(nameof(EnvTagProblemRow.HasFix)));
        var row = new StackPanel { Spacing = 4 };
        row.Children.Add(sentence);
        row.Children.Add(fix);
        return row;
    }

    private static Control BuildTagSuggestion()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("."));
        return text;
    }

    /// <summary>The open project: its name, stage picker, variables, items and actions.</summary>
    private static Control BuildProjectDetail()
    {
        var title = new TextBlock();
        title.Classes.Add("title");
        title.Bind(TextBlock.TextProperty, new Binding(nameof(EnvProjectViewModel.Name)));

        var stages = new ComboBox { ItemTemplate = new FuncDataTemplate<EnvEnvironmentEntries>((stage, _) => new TextBlock { Text = stage?.Name }) };
        Avalonia.Automation.AutomationProperties.SetName(stages, Strings.AddStageLabel);
        stages.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(EnvProjectViewModel.Environments)));
        stages.Bind(SelectingItemsControl.SelectedValueProperty, new Binding(nameof(EnvProjectViewModel.SelectedProfile)) { Mode = BindingMode.TwoWay });
        stages.SelectedValueBinding = new Binding(nameof(EnvEnvironmentEntries.Name));

        var actions = new WrapPanel { Orientation = Orientation.Horizontal };
        actions.Children.Add(CommandButton(Strings.CopyAsDotEnv, "Copy.CopyDotEnvCommand", "sm"));
        actions.Children.Add(CommandButton(Strings.CopyReferences, "Copy.CopyReferencesCommand", "sm"));
        actions.Children.Add(CommandButton(Strings.CopyRunCommand, "Copy.CopyRunCommandCommand", "sm"));
        actions.Children.Add(CommandButton(Strings.AddStage, nameof(EnvProjectViewModel.BeginAddProfileCommand), "sm"));

        var newStage = new TextBox { Watermark = Strings.AddAStageSuchAsStagingOrProd };
        newStage.Bind(TextBox.TextProperty, new Binding(nameof(EnvProjectViewModel.NewProfileName)) { Mode = BindingMode.TwoWay });
        var addStage = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        addStage.Bind(IsVisibleProperty, new Binding(nameof(EnvProjectViewModel.IsAddingProfile)));
        addStage.Children.Add(newStage);
        addStage.Children.Add(CommandButton(Strings.AddStage, nameof(EnvProjectViewModel.AddProfileCommand), "sm", "primary"));

        var variables = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<EnvVariableRow>((variable, _) =>
            {
                var row = new DockPanel();
                var remove = new Button { Content = "×" };
                remove.Bind(Button.CommandProperty, new Binding(nameof(EnvVariableRow.RemoveCommand)));
                DockPanel.SetDock(remove, Dock.Right);
                row.Children.Add(remove);
                var key = new TextBlock();
                key.Bind(TextBlock.TextProperty, new Binding(nameof(EnvVariableRow.DisplayKey)));
                row.Children.Add(key);
                return row;
            }),
        };
        variables.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(EnvProjectViewModel.Variables)));

        var members = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<EnvMemberRow>((member, _) =>
            {
                var text = new TextBlock();
                text.Bind(TextBlock.TextProperty, new Binding(nameof(EnvMemberRow.Title)));
                return text;
            }),
        };
        members.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(EnvProjectViewModel.Members)));

        var candidates = new ComboBox { MinWidth = 240 };
        Avalonia.Automation.AutomationProperties.SetName(candidates, Strings.AddItem);
        candidates.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(EnvProjectViewModel.Candidates)));
        candidates.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(nameof(EnvProjectViewModel.Candidate)) { Mode = BindingMode.TwoWay });
        var addEntry = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        addEntry.Bind(IsVisibleProperty, new Binding(nameof(EnvProjectViewModel.IsAddingEntry)));
        addEntry.Children.Add(candidates);
        addEntry.Children.Add(CommandButton(Strings.AddItem, nameof(EnvProjectViewModel.AddEntryCommand), "sm", "primary"));
        addEntry.Children.Add(CommandButton(Strings.Cancel, nameof(EnvProjectViewModel.CancelAddEntryCommand), "sm"));

        var detail = new StackPanel { Spacing = 12 };
        detail.Children.Add(title);
        detail.Children.Add(stages);
        detail.Children.Add(actions);
        detail.Children.Add(addStage);
        detail.Children.Add(variables);
        detail.Children.Add(members);
        detail.Children.Add(addEntry);
        return detail;
    }

    private partial class XamlClosure_19
    {
        /// <summary>One item of a stage's members list (.9 asks for it by this name).</summary>
        public static object Build_20(IServiceProvider serviceProvider) => BuildMemberRow();
    }
}
