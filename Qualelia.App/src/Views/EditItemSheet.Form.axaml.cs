/*
 * Builds the edit-item sheet in code: a scrolling form bound to the Edit view model, above a
 * footer that stays fixed.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using Qualelia.App.Controls;
using Qualelia.App.Resources;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class EditItemSheet : UserControl
{
    /// <summary>
    /// Named elements join a local name scope, which is attached and completed only after the whole
    /// tree exists.
    /// </summary>
    private void InitializeComponent()
    {
        var names = new NameScope();

        T Named<T>(T element, string name) where T : StyledElement
        {
            element.Name = name;
            names.Register(name, element);
            return element;
        }

        Bind(IsVisibleProperty, new Binding("Detail.Edit.IsOpen") { FallbackValue = false });
        ShowInView.SetOnShow(this, true);
        Styles.Add(LoadSheetStyles());

        // Problem shown above the footer buttons.
        var errorIcon = new KpIcon
        {
            Icon = "alert-triangle",
            Size = 14,
            Margin = new Thickness(0, 2, 8, 0),
            VerticalAlignment = VerticalAlignment.Top,
        };
        errorIcon.Bind(KpIcon.ForegroundProperty, errorIcon.GetResourceObservable("KpDanger"));

        var errorText = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
            Classes = { "secondary", "size-13" },
        };
        MachineRuns.SetInText(errorText, true);
        Grid.SetColumn(errorText, 1);
        errorText.Bind(Announcer.SaysProperty, new Binding("Detail.Edit.Error"));
        errorText.Bind(TextBlock.TextProperty, new Binding("Detail.Edit.Error"));

        var errorNote = Named(new Border
        {
            Classes = { "note", "problem" },
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                Children = { errorIcon, errorText },
            },
        }, "EditError");
        errorNote.Bind(IsVisibleProperty, new Binding("Detail.Edit.HasError") { FallbackValue = false });

        var cancelButton = Named(new Button { Content = Strings.Cancel }, "CancelEdit");
        cancelButton.Bind(Button.CommandProperty, new Binding("Detail.Edit.CancelCommand") { FallbackValue = null });

        var saveButton = Named(new Button { Content = Strings.Save, Classes = { "primary" } }, "SaveEdit");
        saveButton.Bind(Button.CommandProperty, new Binding("Detail.Edit.SaveCommand") { FallbackValue = null });

        var footer = new StackPanel
        {
            Spacing = 12,
            Margin = new Thickness(0, 16, 0, 0),
            Children =
            {
                errorNote,
                new Border { Classes = { "divider" }, Margin = new Thickness(-20, 0, -20, 0) },
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Children = { cancelButton, saveButton },
                },
            },
        };
        DockPanel.SetDock(footer, Dock.Bottom);

        // Lines reported by the last save.
        var saveLineList = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<string>((_, _) => BuildSaveLine()),
        };
        saveLineList.Bind(ItemsControl.ItemsSourceProperty, new Binding("SaveLines"));

        var saveLines = Named(new Border { Classes = { "note" }, Child = saveLineList }, "SaveLines");
        saveLines.Bind(IsVisibleProperty, new Binding("HasSaveLines") { FallbackValue = false });
        ShowInView.SetOnShow(saveLines, true);

        // Item header: monogram, title and notes about the title.
        var monogram = new Monogram { Size = 64, HorizontalAlignment = HorizontalAlignment.Center };
        monogram.Bind(Monogram.TitleProperty, new Binding("Title"));
        monogram.Bind(Monogram.IdProperty, new Binding("Id"));
        monogram.Bind(Monogram.MarkProperty, new Binding("Mark"));

        var titleBox = Named(new TextBox
        {
            Classes = { "bare", "title", "title-field", "size-20" },
            FontWeight = FontWeight.Bold,
            PlaceholderText = Strings.Title,
        }, "DraftTitle");
        titleBox.Bind(TextBox.TextProperty, new Binding("Title"));
        AutomationProperties.SetName(titleBox, Strings.Title);

        var titleProblem = Named(new TextBlock
        {
            Classes = { "caption", "danger" },
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
        }, "TitleProblem");
        titleProblem.Bind(IsVisibleProperty, new Binding("HasTitleProblem"));
        titleProblem.Bind(Announcer.SaysProperty, new Binding("TitleProblem"));
        titleProblem.Bind(TextBlock.TextProperty, new Binding("TitleProblem"));

        var renameAgentNote = Named(new TextBlock
        {
            Classes = { "caption" },
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
        }, "RenameAgentNote");
        renameAgentNote.Bind(TextBlock.TextProperty, new Binding("RenameAgentNote"));
        renameAgentNote.Bind(IsVisibleProperty, new Binding("RenameAgentNote") { Converter = StringConverters.IsNotNullOrEmpty, FallbackValue = false });

        // Username.
        var usernameBox = Named(new UsernameBox { Classes = { "bare" }, ListsAsTyped = true }, "DraftUsername");
        usernameBox.Bind(AutoCompleteBox.TextProperty, new Binding("Username") { Mode = BindingMode.TwoWay });
        usernameBox.Bind(AutoCompleteBox.ItemsSourceProperty, new Binding("UsernameOptions"));
        usernameBox.Bind(AutoCompleteBox.ItemFilterProperty, new Binding("UsernameFilter"));
        usernameBox.Bind(UsernameBox.SuggestionsProperty, new Binding("UsernameSuggestions"));
        usernameBox.Bind(Announcer.SaysProperty, new Binding("UsernameAnnouncement"));
        AutomationProperties.SetName(usernameBox, Strings.Username);

        var usernameRow = new FieldRow
        {
            Classes = { "item-field", "adaptive" },
            Label = Strings.Username,
            Content = usernameBox,
        };

        // Replacement password.
        var generateButton = Named(new Button
        {
            Classes = { "icon", "ghost", "sm" },
            Content = new KpIcon { Icon = "wand-2", Size = 14 },
        }, "ReplacementPasswordGenerate");
        generateButton.Bind(Button.CommandProperty, new Binding("GeneratePasswordCommand"));
        ToolTip.SetTip(generateButton, Strings.GenerateAPassword);
        AutomationProperties.SetName(generateButton, Strings.GenerateAPassword);

        // "…": the Generate Password dialog with its options, which the items screen opens.
        var optionsButton = Named(new Button { Classes = { "ghost", "sm" }, Content = "…" }, "GenerateWithOptions");
        optionsButton.Click += (sender, e) => this.FindAncestorOfType<EntriesView>()?.OnGenerateWithOptions(sender, e);
        ToolTip.SetTip(optionsButton, Strings.GeneratePassword);

        var passwordInput = Named(new MaskedInput
        {
            Classes = { "bare" },
            AllowsPaste = true,
            PlaceholderText = Strings.Unchanged,
        }, "ReplacementPassword");
        passwordInput.Bind(MaskedInput.SinkProperty, new Binding("ReplacementPassword"));
        passwordInput.Bind(MaskedInput.MaskedLengthProperty, new Binding("ReplacementPassword.MaskedLength"));
        AutomationProperties.SetName(passwordInput, Strings.NewPassword);

        var passwordHint = new TextBlock
        {
            Classes = { "caption" },
            TextAlignment = TextAlignment.Right,
            TextWrapping = TextWrapping.Wrap,
        };
        passwordHint.Bind(IsVisibleProperty, new Binding("ReplacementPassword.Note.Length"));
        passwordHint.Bind(TextBlock.TextProperty, new Binding("ReplacementPassword.Note"));

        var passwordRow = new FieldRow
        {
            Classes = { "item-field", "adaptive" },
            Label = Strings.Password,
            Actions = new StackPanel { Orientation = Orientation.Horizontal, Children = { generateButton, optionsButton } },
            Content = new StackPanel
            {
                Spacing = 6,
                Children = { passwordInput, passwordHint },
            },
        };

        // URL.
        var urlBox = Named(new TextBox { Classes = { "bare" }, PlaceholderText = "https://" }, "DraftUrl");
        urlBox.Bind(TextBox.TextProperty, new Binding("Url"));
        AutomationProperties.SetName(urlBox, Strings.URL);

        var urlRow = new FieldRow
        {
            Classes = { "item-field", "adaptive" },
            Label = Strings.URL,
            Content = urlBox,
        };

        // Notes.
        var notesBox = Named(new TextBox
        {
            Classes = { "bare", "lines" },
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 56,
            VerticalContentAlignment = VerticalAlignment.Top,
        }, "DraftNotes");
        notesBox.Bind(TextBox.TextProperty, new Binding("Notes"));
        AutomationProperties.SetName(notesBox, Strings.Notes);

        var notesRow = new FieldRow
        {
            Classes = { "item-field", "adaptive", "top-label" },
            Label = Strings.Notes,
            Content = notesBox,
        };

        var itemEdit = Named(new Border
        {
            Classes = { "group" },
            Child = new StackPanel
            {
                Children =
                {
                    new StackPanel
                    {
                        Spacing = 10,
                        Margin = new Thickness(14, 20, 14, 12),
                        Children = { monogram, titleBox, titleProblem, renameAgentNote },
                    },
                    new Border { Classes = { "divider" }, Margin = new Thickness(14, 0, 14, 0) },
                    new GroupedRows
                    {
                        Children = { usernameRow, passwordRow, urlRow, notesRow },
                    },
                },
            },
        }, "ItemEdit");

        // Custom fields.
        var editedFields = Named(new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(BuildFieldsPanel),
            ItemTemplate = new FuncDataTemplate<EditedFieldRow>((_, _) => BuildEditedField()),
        }, "EditedFields");
        editedFields.Bind(ItemsControl.ItemsSourceProperty, new Binding("Fields"));
        editedFields.Bind(IsVisibleProperty, new Binding("Fields.Count"));

        var addFieldButton = Named(new Button
        {
            Classes = { "ghost", "sm", "add-field" },
            HorizontalAlignment = HorizontalAlignment.Left,
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Children =
                {
                    new KpIcon { Icon = "plus", Size = 14 },
                    new TextBlock { Text = Strings.AddField, VerticalAlignment = VerticalAlignment.Center },
                },
            },
        }, "AddEditedField");
        addFieldButton.Bind(Button.CommandProperty, new Binding("AddFieldCommand"));
        AutomationProperties.SetName(addFieldButton, Strings.AddField);

        var customFields = new StackPanel
        {
            Spacing = 6,
            Children =
            {
                new TextBlock { Classes = { "section-heading" }, Text = Strings.CustomFields },
                new Border
                {
                    Classes = { "group" },
                    Child = new GroupedRows
                    {
                        Children =
                        {
                            editedFields,
                            new FieldRow
                            {
                                Classes = { "item-field", "named" },
                                Content = addFieldButton,
                            },
                        },
                    },
                },
            },
        };

        // Tags.
        var draftTags = Named(new ItemsControl
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            ItemsPanel = new FuncTemplate<Panel?>(BuildTagsPanel),
            ItemTemplate = new FuncDataTemplate<EntryTagChip>((_, _) => BuildTagChip()),
        }, "DraftTags");
        draftTags.Bind(ItemsControl.ItemsSourceProperty, new Binding("Tags"));
        draftTags.Bind(IsVisibleProperty, new Binding("Tags.Count"));

        var tagBox = Named(new AutoCompleteBox
        {
            Classes = { "bare", "mono" },
            FilterMode = AutoCompleteFilterMode.ContainsOrdinal,
            PlaceholderText = "env:billing:prod",
        }, "EditTag");
        AutomationProperties.SetName(tagBox, Strings.AddTag);
        tagBox.Bind(AutoCompleteBox.TextProperty, new Binding("TagDraft") { Mode = BindingMode.TwoWay });
        tagBox.Bind(AutoCompleteBox.ItemsSourceProperty, new Binding("TagSuggestions"));

        var addTagButton = Named(new Button
        {
            Classes = { "ghost", "sm" },
            Content = Strings.AddTag,
        }, "EditAddTag");
        Grid.SetColumn(addTagButton, 1);
        addTagButton.Bind(Button.CommandProperty, new Binding("AddTagCommand"));

        var tagEntry = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 8,
            Children = { tagBox, addTagButton },
        };
        tagEntry.Bind(FormKeys.ConfirmProperty, new Binding("AddTagCommand"));

        var tagsGroup = new Border
        {
            Classes = { "group" },
            Child = new GroupedRows
            {
                Children =
                {
                    new FieldRow
                    {
                        Classes = { "item-field", "adaptive" },
                        Label = Strings.Tags,
                        Content = new StackPanel
                        {
                            Spacing = 6,
                            Children = { draftTags, tagEntry },
                        },
                    },
                },
            },
        };

        var rows = new StackPanel
        {
            Spacing = 16,
            Children = { saveLines, itemEdit, customFields, tagsGroup },
        };
        rows.Bind(DataContextProperty, new Binding("Detail.Edit"));

        var editRows = Named(new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = rows,
        }, "EditRows");

        var editSheet = Named(new Border
        {
            Classes = { "dialog", "item-sheet" },
            Width = 520,
            MaxWidth = 520,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 24, 0, 0),
            Child = new DockPanel
            {
                Children = { footer, editRows },
            },
        }, "EditSheet");
        KeyboardNavigation.SetTabNavigation(editSheet, KeyboardNavigationMode.Cycle);
        AutomationProperties.SetName(editSheet, Strings.EditItemSheet);
        editSheet.Bind(FormKeys.ConfirmProperty, new Binding("Detail.Edit.SaveCommand") { FallbackValue = null });
        editSheet.Bind(FormKeys.CancelProperty, new Binding("Detail.Edit.CancelCommand") { FallbackValue = null });

        Content = new Border
        {
            Classes = { "backdrop" },
            Padding = new Thickness(24),
            Child = editSheet,
        };

        NameScope.SetNameScope(this, names);
        names.Complete();
    }
}
