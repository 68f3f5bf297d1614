/*
 * The builders the EnvSetsView skeleton (.Layout) calls that no piece supplied: a project row of the
 * list, the malformed-tag panel, row and suggestion, the paste row's theme and the included
 * styles, and the open project's detail (rename and delete, the stages compared, the copy and
 * export actions, the variables with the add and paste editor, the items, and the linked folder).
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Styling;
using Qualelia.App.Controls;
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

    /// <summary>
    /// Called from the EnvironmentRows item template once for each realized EnvListRow, so every
    /// row gets its own controls. All the bindings here resolve against that row as the data
    /// context. The AutomationId also comes from the row, which gives UI automation a stable handle
    /// on each list entry.
    /// </summary>
    private static Control BuildEnvironmentRow()
    {
        var name = new TextBlock();
        name.Bind(TextBlock.TextProperty, new Binding(nameof(EnvListRow.Title)));
        var count = new TextBlock();
        count.Classes.Add("caption");
        count.Bind(TextBlock.TextProperty, new Binding(nameof(EnvListRow.Count)));
        // In a DockPanel with LastChildFill, the child added last takes the leftover space. The
        // count is docked right and added first, and the name is added last, so the name stretches
        // across the width the count leaves free.
        var row = new DockPanel { LastChildFill = true };
        DockPanel.SetDock(count, Dock.Right);
        row.Children.Add(count);
        row.Children.Add(name);
        row.Bind(Avalonia.Automation.AutomationProperties.AutomationIdProperty, new Binding(nameof(EnvListRow.AutomationId)));
        return row;
    }

    /// <summary>
    /// This is handed out through a FuncTemplate, so each call returns a new panel, never a shared
    /// one. The 6 px spacing separates the tag problem rows.
    /// </summary>
    private static Panel BuildTagProblemsPanel() => new StackPanel { Spacing = 6 };

    /// <summary>
    /// Builds one EnvTagProblemRow: the wrapped sentence sits on top, with the fix and open buttons
    /// below it. The fix button takes its label, command and visibility from the row, so a row
    /// whose HasFix is false shows only the Open button.
    /// </summary>
    private static Control BuildTagProblemRow()
    {
        var sentence = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        sentence.Bind(TextBlock.TextProperty, new Binding(nameof(EnvTagProblemRow.Sentence)));
        var fix = new Button();
        fix.Classes.Add("sm");
        fix.Bind(ContentControl.ContentProperty, new Binding(nameof(EnvTagProblemRow.FixLabel)));
        fix.Bind(Button.CommandProperty, new Binding(nameof(EnvTagProblemRow.Change)));
        fix.Bind(IsVisibleProperty, new Binding(nameof(EnvTagProblemRow.HasFix)));
        // The "Open" command path resolves against the problem row, not against the screen's view
        // model.
        var open = CommandButton(Strings.OpenItem, nameof(EnvTagProblemRow.Open), "sm");
        var row = new StackPanel { Spacing = 4 };
        row.Children.Add(sentence);
        row.Children.Add(Row(fix, open));
        return row;
    }

    /// <summary>
    /// Each suggestion is a bare string, so the "." path binds the text to the item itself.
    /// </summary>
    private static Control BuildTagSuggestion()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("."));
        return text;
    }

    /// <summary>The open project: its name with rename and delete, the stages compared side by side (each
    /// picks the stage, and renames it), its actions, the chosen stage's variables with the add and paste
    /// editor, its items, and the folder linked on this computer with its scan and import review.</summary>
    private static Control BuildProjectDetail()
    {
        var title = new TextBlock();
        title.Classes.Add("title");
        title.Bind(TextBlock.TextProperty, new Binding(nameof(EnvProjectViewModel.Name)));
        var head = Row(title,
            CommandButton(Strings.RenameEnvironmentLabel, nameof(EnvProjectViewModel.BeginRenameCommand), "sm"),
            CommandButton(Strings.DeleteEnvironmentLabel, nameof(EnvProjectViewModel.BeginDeleteCommand), "sm"));
        // The head row stays visible at all times. IsRenaming and IsConfirmingDelete decide
        // whether the rename editor and the delete question appear beneath it.
        var rename = Row(Box(nameof(EnvProjectViewModel.NameEditorText), Strings.RenameEnvironmentLabel),
            CommandButton(Strings.Rename, nameof(EnvProjectViewModel.CommitRenameCommand), "sm", "primary"),
            CommandButton(Strings.Cancel, nameof(EnvProjectViewModel.CancelRenameCommand), "sm"));
        rename.Bind(IsVisibleProperty, new Binding(nameof(EnvProjectViewModel.IsRenaming)));
        // StringFormat puts the project name into {0}. With Name "billing-api" the text reads
        // "Delete billing-api? Its own items move to Trash…".
        var delete = Row(Text(new Binding(nameof(EnvProjectViewModel.Name)) { StringFormat = "Delete {0}? Its own items move to Trash; items other projects use only lose its tags." }),
            CommandButton(Strings.Delete, nameof(EnvProjectViewModel.DeleteCommand), "sm", "danger"),
            CommandButton(Strings.Cancel, nameof(EnvProjectViewModel.CancelDeleteCommand), "sm"));
        delete.Bind(IsVisibleProperty, new Binding(nameof(EnvProjectViewModel.IsConfirmingDelete)));

        // The stages as columns: a click picks the stage, its badge counts the values it lacks.
        var columns = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 }),
            ItemTemplate = new FuncDataTemplate<EnvProfileColumn>((_, _) =>
            {
                // This is a ToggleButton, so the stage that IsSelected marks shows as checked
                // among the columns.
                var pick = new ToggleButton();
                pick.Bind(ContentControl.ContentProperty, new MultiBinding
                {
                    Converter = new Avalonia.Data.Converters.FuncMultiValueConverter<object?, string>(parts =>
                    {
                        // The values arrive in the order of the Bindings list below, DisplayName
                        // first and MissingCount second. With "prod" and 3 the label is "prod (3
                        // missing)". With 0, or with a count that is not yet an int, the label is
                        // just "prod".
                        var list = parts.ToList();
                        return list[1] is int missing && missing > 0 ? $"{list[0]} ({missing} missing)" : $"{list[0]}";
                    }),
                    Bindings = { new Binding(nameof(EnvProfileColumn.DisplayName)), new Binding(nameof(EnvProfileColumn.MissingCount)) },
                });
                // OneWay, so a click never writes the toggle state back into IsSelected. The
                // change goes through the Select command instead.
                pick.Bind(ToggleButton.IsCheckedProperty, new Binding(nameof(EnvProfileColumn.IsSelected)) { Mode = BindingMode.OneWay });
                pick.Bind(Button.CommandProperty, new Binding(nameof(EnvProfileColumn.Select)));
                pick.Bind(ToolTip.TipProperty, new Binding(nameof(EnvProfileColumn.Tip)));
                pick.Bind(Avalonia.Automation.AutomationProperties.NameProperty, new Binding(nameof(EnvProfileColumn.Spoken)));
                // The pencil glyph tells a screen reader nothing, so the next line gives the
                // button a spoken name.
                var renameStage = CommandButton("✎", nameof(EnvProfileColumn.Rename), "ghost", "sm");
                Avalonia.Automation.AutomationProperties.SetName(renameStage, Strings.RenameStageLabel);
                return new StackPanel { Orientation = Orientation.Horizontal, Children = { pick, renameStage } };
            }),
        };
        columns.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(EnvProjectViewModel.Columns)));
        // The stage rename editor binds to the project, not to a column. One editor therefore
        // serves every column, and it shows while IsRenamingStage is true.
        var stageRename = Row(Box(nameof(EnvProjectViewModel.StageNameText), Strings.RenameStageLabel),
            CommandButton(Strings.Rename, nameof(EnvProjectViewModel.CommitStageRenameCommand), "sm", "primary"),
            CommandButton(Strings.Cancel, nameof(EnvProjectViewModel.CancelStageRenameCommand), "sm"));
        stageRename.Bind(IsVisibleProperty, new Binding(nameof(EnvProjectViewModel.IsRenamingStage)));

        var actions = new WrapPanel { Orientation = Orientation.Horizontal };
        // A dotted path such as "Copy.CopyDotEnvCommand" walks from the project's Copy property to
        // that object's command. The copy and export commands live there, and Import .env binds to
        // Folder.ChooseFileCommand.
        actions.Children.Add(CommandButton(Strings.CopyAsDotEnv, "Copy.CopyDotEnvCommand", "sm"));
        actions.Children.Add(CommandButton(Strings.CopyReferences, "Copy.CopyReferencesCommand", "sm"));
        actions.Children.Add(CommandButton(Strings.CopyRunCommand, "Copy.CopyRunCommandCommand", "sm"));
        actions.Children.Add(CommandButton(Strings.ExportEnvQualeliaLabel, "Copy.ExportReferencesCommand", "sm"));
        actions.Children.Add(CommandButton(Strings.ImportEnvLabel, "Folder.ChooseFileCommand", "sm"));
        actions.Children.Add(CommandButton(Strings.AddStage, nameof(EnvProjectViewModel.BeginAddProfileCommand), "sm"));
        // The copy confirmation row asks the question held in Copy.CopyQuestion. It shows only
        // while Copy.IsConfirmingCopy is true.
        var confirmCopy = Row(Text(new Binding("Copy.CopyQuestion")),
            CommandButton(Strings.Copy, "Copy.ConfirmCopyCommand", "sm", "primary"),
            CommandButton(Strings.Cancel, "Copy.CancelCopyCommand", "sm"));
        confirmCopy.Bind(IsVisibleProperty, new Binding("Copy.IsConfirmingCopy"));

        var newStage = new TextBox { Watermark = Strings.AddAStageSuchAsStagingOrProd };
        // TwoWay is set explicitly, so the typed stage name reaches NewProfileName before
        // AddProfileCommand runs.
        newStage.Bind(TextBox.TextProperty, new Binding(nameof(EnvProjectViewModel.NewProfileName)) { Mode = BindingMode.TwoWay });
        var addStage = Row(newStage, CommandButton(Strings.AddStage, nameof(EnvProjectViewModel.AddProfileCommand), "sm", "primary"));
        addStage.Bind(IsVisibleProperty, new Binding(nameof(EnvProjectViewModel.IsAddingProfile)));

        // Each key across the stages: the chosen stage's value can be removed, the others are said.
        var keys = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<EnvKeyRow>((_, _) =>
            {
                // This uses the same monospace key column with a 160 minimum width as the preview
                // rows that Rows builds.
                var key = new TextBlock { MinWidth = 160, FontFamily = new Avalonia.Media.FontFamily("monospace") };
                key.Bind(TextBlock.TextProperty, new Binding(nameof(EnvKeyRow.DisplayKey)));
                // Holds one cell per stage for this key, laid out horizontally with 16 px spacing.
                // Each cell shows only its Spoken text.
                var cells = new ItemsControl
                {
                    ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16 }),
                    ItemTemplate = new FuncDataTemplate<EnvProfileCell>((_, _) => Text(new Binding(nameof(EnvProfileCell.Spoken)))),
                };
                cells.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(EnvKeyRow.Cells)));
                // The remove command path resolves against the EnvKeyRow's Variable. The button
                // shows only when HasVariable is true.
                var remove = CommandButton("×", "Variable.RemoveCommand", "ghost");
                Avalonia.Automation.AutomationProperties.SetName(remove, Strings.RemoveKey);
                remove.Bind(IsVisibleProperty, new Binding(nameof(EnvKeyRow.HasVariable)));
                var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, Children = { key, cells, remove } };
                // The row's accessible name comes from the key row's Spoken text rather than from
                // the pieces inside it.
                row.Bind(Avalonia.Automation.AutomationProperties.NameProperty, new Binding(nameof(EnvKeyRow.Spoken)));
                return row;
            }),
        };
        keys.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(EnvProjectViewModel.Keys)));

        // One variable typed in (its value never held as text), or a .env pasted from the clipboard.
        var newName = Box("Paste.NewName", "API_KEY");
        newName.MinWidth = 180;
        // The name box and the value input bind to two separate focus request sources, so the view
        // model can send the keyboard to either one.
        newName.Bind(FocusOn.RequestsProperty, new Binding("Paste.FocusRequests"));
        // Unlike the name box, nothing here binds a text property. The input is wired to the
        // Paste.NewValue object through Sink, and its displayed length comes from that object's
        // MaskedLength.
        var newValue = new MaskedInput { MinWidth = 220, PlaceholderText = "value" };
        newValue.Bind(FocusOn.RequestsProperty, new Binding("Paste.ValueFocusRequests"));
        newValue.Bind(MaskedInput.SinkProperty, new Binding("Paste.NewValue"));
        newValue.Bind(MaskedInput.MaskedLengthProperty, new Binding("Paste.NewValue.MaskedLength"));
        // Wraps, so Paste .env stays in reach in a narrow window.
        var addVariable = new WrapPanel { ItemSpacing = 8, LineSpacing = 8 };
        addVariable.Children.AddRange([newName, newValue,
            CommandButton(Strings.AddVariable, "Paste.SaveNewCommand", "sm", "primary"),
            CommandButton(Strings.PasteDotEnvLabel, "Paste.PasteCommand", "sm")]);
        // Carries the "danger" class. It shows only while Paste.HasNewProblem is true.
        var newProblem = Text(new Binding("Paste.NewProblem"));
        newProblem.Classes.Add("danger");
        newProblem.Bind(IsVisibleProperty, new Binding("Paste.HasNewProblem"));
        var pasteNote = Text(new Binding("Paste.Note"));
        pasteNote.Bind(IsVisibleProperty, new Binding("Paste.HasNote"));
        // The paste preview shows only while Paste.IsPreviewing is true. It reuses the Rows list
        // that the folder review also uses, here fed from Paste.Rows.
        var preview = new StackPanel { Spacing = 6 };
        preview.Bind(IsVisibleProperty, new Binding("Paste.IsPreviewing"));
        preview.Children.Add(Rows("Paste.Rows"));
        var pasteNotes = Text(new Binding("Paste.Notes"));
        pasteNotes.Bind(IsVisibleProperty, new Binding("Paste.HasNotes"));
        preview.Children.Add(pasteNotes);
        // CommandButton sets an empty Content first, and the binding on the next line replaces it
        // with Paste.SaveLabel. The confirm label therefore comes from the view model.
        var write = CommandButton(string.Empty, "Paste.ConfirmCommand", "sm", "primary");
        write.Bind(ContentControl.ContentProperty, new Binding("Paste.SaveLabel"));
        preview.Children.Add(Row(write, CommandButton(Strings.Cancel, "Paste.CancelCommand", "sm")));

        // The template ignores its item parameter and binds Title through the data context
        // instead.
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

        // The chosen candidate is written back to Candidate two-way. The combo box has no visible
        // label, so the AddItem string serves as its accessible name.
        var candidates = new ComboBox { MinWidth = 240 };
        Avalonia.Automation.AutomationProperties.SetName(candidates, Strings.AddItem);
        candidates.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(EnvProjectViewModel.Candidates)));
        candidates.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(nameof(EnvProjectViewModel.Candidate)) { Mode = BindingMode.TwoWay });
        var addEntry = Row(candidates,
            CommandButton(Strings.AddItem, nameof(EnvProjectViewModel.AddEntryCommand), "sm", "primary"),
            CommandButton(Strings.Cancel, nameof(EnvProjectViewModel.CancelAddEntryCommand), "sm"));
        addEntry.Bind(IsVisibleProperty, new Binding(nameof(EnvProjectViewModel.IsAddingEntry)));

        // The order in which children are added here is their top-to-bottom order on screen, with
        // the folder section last. Hidden sections collapse, and their spacing goes with them.
        var detail = new StackPanel { Spacing = 12 };
        detail.Children.Add(head);
        detail.Children.Add(rename);
        detail.Children.Add(delete);
        detail.Children.Add(columns);
        detail.Children.Add(stageRename);
        detail.Children.Add(actions);
        detail.Children.Add(confirmCopy);
        detail.Children.Add(addStage);
        detail.Children.Add(keys);
        detail.Children.Add(addVariable);
        detail.Children.Add(newProblem);
        detail.Children.Add(pasteNote);
        detail.Children.Add(preview);
        detail.Children.Add(members);
        detail.Children.Add(addEntry);
        detail.Children.Add(BuildFolder());
        return detail;
    }

    /// <summary>The folder this project lives in on this computer: set up, scanned, and its .env files reviewed and imported.</summary>
    private static Control BuildFolder()
    {
        // The summary line shows the folder and the stage side by side, with a button that opens
        // the set-up row.
        var line = Row(Text(new Binding("Folder.FolderLine")), Text(new Binding("Folder.StageLine")),
            CommandButton(Strings.ChangeFolderLabel, "Folder.SetUpCommand", "sm"));
        // Raises Box's 140 minimum width so a long folder path stays readable.
        var directory = Box("Folder.Directory", Strings.ChooseTheFolderThisProjectLivesIn);
        directory.MinWidth = 320;
        // The "dev" watermark doubles as the stage box's accessible name.
        var stage = Box("Folder.Stage", "dev");
        var setUp = Row(directory, stage,
            CommandButton("…", "Folder.ChooseDirectoryCommand", "sm"),
            CommandButton(Strings.Save, "Folder.SaveCommand", "sm", "primary"),
            CommandButton(Strings.Cancel, "Folder.CancelSetUpCommand", "sm"));
        setUp.Bind(IsVisibleProperty, new Binding("Folder.IsSettingUp"));
        // The offer banner shows while Folder.OffersMove is true. Review… starts the move review
        // below it.
        var banner = Row(Text(new Binding("Folder.BannerText")),
            CommandButton("Review…", "Folder.BeginMoveCommand", "sm", "primary"),
            CommandButton(Strings.Dismiss, "Folder.DismissCommand", "sm"));
        banner.Bind(IsVisibleProperty, new Binding("Folder.OffersMove"));

        // The whole review block shows only while Folder.IsReviewingMove is true.
        var review = new StackPanel { Spacing = 6 };
        review.Bind(IsVisibleProperty, new Binding("Folder.IsReviewingMove"));
        var reviewTitle = Text(new Binding("Folder.ReviewTitle"));
        reviewTitle.FontWeight = Avalonia.Media.FontWeight.SemiBold;
        review.Children.Add(reviewTitle);
        review.Children.Add(Rows("Folder.MoveRows"));
        // MoveNotes holds strings, so each note binds to the item itself through ".".
        var notes = new ItemsControl { ItemTemplate = new FuncDataTemplate<string>((_, _) => Text(new Binding("."))) };
        notes.Bind(ItemsControl.ItemsSourceProperty, new Binding("Folder.MoveNotes"));
        review.Children.Add(notes);
        // Each tuple pairs a text path with the path that decides its visibility. Both refusals
        // get the same wrapped text, and they are added in this order.
        foreach (var (path, shown) in new[] { ("Folder.MoveRefusal", "Folder.HasMoveRefusal"), ("Folder.MoveOnlyRefusal", "Folder.HasMoveOnlyRefusal") })
        {
            var refusal = Text(new Binding(path));
            refusal.Bind(IsVisibleProperty, new Binding(shown));
            review.Children.Add(refusal);
        }

        // The delete warning has no visibility binding of its own, so it shows whenever the review
        // block does.
        review.Children.Add(Text(new Binding("Folder.DeleteWarning")));
        review.Children.Add(Row(CommandButton("Move into the vault", "Folder.ConfirmMoveCommand", "sm", "primary"),
            CommandButton(Strings.ImportAndKeepTheFile, "Folder.ImportKeepCommand", "sm"),
            CommandButton(Strings.Cancel, "Folder.CancelMoveCommand", "sm")));

        // The stack shows, in order, the summary line, the set-up row, the offer banner and the
        // review block.
        return new StackPanel { Spacing = 6, Children = { line, setUp, banner, review } };
    }

    /// <summary>The rows a paste or a file would write: key, what happens to it, and the other projects it touches.</summary>
    private static ItemsControl Rows(string path)
    {
        // Builds the preview list for whichever path the caller passes, such as Paste.Rows or
        // Folder.MoveRows. Every row has the same three parts: key, change and the other projects
        // it touches.
        var rows = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<EnvPastePreviewRow>((_, _) =>
            {
                var key = new TextBlock { MinWidth = 160, FontFamily = new Avalonia.Media.FontFamily("monospace") };
                key.Bind(TextBlock.TextProperty, new Binding(nameof(EnvPastePreviewRow.Key)));
                // The tooltip on the change text comes from the row's Tip.
                var change = Text(new Binding(nameof(EnvPastePreviewRow.Change)));
                change.Bind(ToolTip.TipProperty, new Binding(nameof(EnvPastePreviewRow.Tip)));
                var also = Text(new Binding(nameof(EnvPastePreviewRow.Also)));
                also.Classes.Add("caption");
                return new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, Children = { key, change, also } };
            }),
        };
        rows.Bind(ItemsControl.ItemsSourceProperty, new Binding(path));
        return rows;
    }

    /// <summary>
    /// Wraps, and centers vertically, so a text in a Row sits level with the buttons beside it.
    /// </summary>
    private static TextBlock Text(Binding binding)
    {
        var text = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
        text.Bind(TextBlock.TextProperty, binding);
        return text;
    }

    /// <summary>
    /// Binds the path two-way, so typing updates the view model. The watermark also becomes the
    /// accessible name, and callers raise MinWidth afterwards where they need more room.
    /// </summary>
    private static TextBox Box(string path, string watermark)
    {
        var box = new TextBox { Watermark = watermark, MinWidth = 140 };
        box.Bind(TextBox.TextProperty, new Binding(path) { Mode = BindingMode.TwoWay });
        Avalonia.Automation.AutomationProperties.SetName(box, watermark);
        return box;
    }

    /// <summary>
    /// A WrapPanel, so the children flow onto the next line in a narrow window, in the order given,
    /// with 8 px spacing both across and down.
    /// </summary>
    private static WrapPanel Row(params Control[] children)
    {
        var row = new WrapPanel { ItemSpacing = 8, LineSpacing = 8 };
        row.Children.AddRange(children);
        return row;
    }

    private partial class PageTemplates
    {
        /// <summary>One item of a stage's members list (.StageSection asks for it by this name).</summary>
        public static object BuildMemberItem(IServiceProvider serviceProvider) => BuildMemberRow();
    }
}
