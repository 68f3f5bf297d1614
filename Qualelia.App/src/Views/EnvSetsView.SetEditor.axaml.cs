/*
 * Builds the environment-set pane's controls in code and handles its events. BuildEmptyState and
 * BuildVariableRow create controls whose text, commands and visibility come from bindings to the
 * root model or to each row's DataContext. The handlers toggle value masking on a row and append
 * variables imported from a picked file to the set being edited. Refresh runs whenever the editor
 * collection changes and recomputes the visibility of the tab strip, empty state and items pane.
 * It also unbinds the editor once no set is being edited.
 */
using System.Collections.Specialized;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Platform.Storage;
using Qualelia.App.Controls;
using Qualelia.App.Resources;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class EnvSetsView : UserControl
{
    /// <summary>
    /// This is an instance method because it reads the add-set command from _root once, when the
    /// panel is built, so _root must already be set.
    /// </summary>
    private Control BuildEmptyState() =>
        new StackPanel
        {
            Spacing = 8,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            Children =
            {
                new TextBlock
                {
                    Classes = { "size-12", "muted" },
                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                    TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                    Text = Strings.EnvSetsEmpty,
                },
                new Button
                {
                    Classes = { "primary" },
                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                    Content = Strings.AddSet,
                    Command = _root.AddSetCommand,
                },
            },
        };

    /// <summary>One variable row: key label, warning and note detail, and the value cell.</summary>
    private static Control BuildVariableRow()
    {
        // The method is static because every binding resolves against the row's DataContext, so
        // one builder serves every variable row.
        var row = new FieldRow
        {
            Classes = { "item-field", "variable-row" },
            ActionsFirst = true,
            [!FieldRow.LabelProperty] = new Binding("Key"),
            Detail = new StackPanel
            {
                Spacing = 2,
                Margin = new Avalonia.Thickness(0, 2, 0, 0),
                [!Visual.IsVisibleProperty] = new Binding("HasDetail"),
                Children =
                {
                    new StackPanel
                    {
                        // The warning line is hidden unless IsFlagged is true, while the outer
                        // detail panel hides everything unless HasDetail is true.
                        Orientation = Avalonia.Layout.Orientation.Horizontal,
                        Spacing = 4,
                        [!Visual.IsVisibleProperty] = new Binding("IsFlagged"),
                        Children =
                        {
                            new KpIcon
                            {
                                // The colour comes from the KpWarn resource as a dynamic resource,
                                // so it follows resource changes at runtime.
                                Icon = "alert-triangle",
                                Size = 14,
                                [!KpIcon.ForegroundProperty] = new DynamicResourceExtension("KpWarn"),
                                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                            },
                            new TextBlock
                            {
                                Classes = { "size-11", "flagged" },
                                [!TextBlock.TextProperty] = new Binding("FlagMessage"),
                                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                            },
                        },
                    },
                    new TextBlock
                    {
                        Classes = { "size-11", "muted" },
                        [!TextBlock.TextProperty] = new Binding("Description"),
                        [!Visual.IsVisibleProperty] = new Binding("Description.Length"),
                        TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                        [!ToolTip.TipProperty] = new Binding("DescriptionToolTip"),
                    },
                },
            },
            Content = new Panel
            {
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                [!ToolTip.TipProperty] = new Binding("Value.ToolTip"),
                Children =
                {
                    new ContentControl
                    {
                        // The editor, the value text and the set-value link share one Panel, so
                        // they overlap, and their visibility bindings choose which one shows. The
                        // editor shows only while IsEditing is true. The text shows only when
                        // HasValue is true and IsEditing is false, joined with BoolConverters.And.
                        [!ContentControl.ContentProperty] = new Binding("Variable"),
                        [!Visual.IsVisibleProperty] = new Binding("IsEditing"),
                        ContentTemplate = new FuncDataTemplate<EnvVariableRow>((_, _) => BuildVariableEditor()),
                    },
                    new TextBlock
                    {
                        Classes = { "value" },
                        [!TextBlock.TextProperty] = new Binding("Value.Display"),
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                        [!Visual.IsVisibleProperty] = new MultiBinding
                        {
                            Converter = BoolConverters.And,
                            Bindings =
                            {
                                new Binding("HasValue"),
                                new Binding("!IsEditing"),
                            },
                        },
                    },
                    new Button
                    {
                        Classes = { "link", "accent", "table-action" },
                        Content = Strings.SetValue,
                        [!Button.CommandProperty] = new Binding("Value.SetValueCommand"),
                        [!Visual.IsVisibleProperty] = new Binding("NeedsValue"),
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right,
                        [!AutomationProperties.NameProperty] = new Binding("Key") { StringFormat = Strings.SetAValueForValue },
                    },
                },
            },
        };
        // Adds the "flagged" style class to the row while IsFlagged is true and removes it
        // otherwise, so styles can target flagged rows.
        row.BindClass("flagged", new Binding("IsFlagged"), null);
        return row;
    }

    private void OnVariableToggle(object sender, RoutedEventArgs e)
    {
        // Ignores any sender that is not a Button whose DataContext is a variable row.
        if (sender is not Button { DataContext: EnvVariableRow row })
        {
            return;
        }
        // Masking stays fixed while the edited set is read-only. When Editing is null, the
        // comparison is false and the toggle still happens.
        if (Editing?.IsReadOnly == true)
        {
            return;
        }

        row.IsMaskedDisplay = !row.IsMaskedDisplay;
    }

    /// <summary>
    /// Import needs a host for the toast and an edited set that is not read-only.
    /// </summary>
    private async void OnImportClick(object? sender, RoutedEventArgs e)
    {
        if (_host is null || Editing is null || Editing.IsReadOnly)
        {
            return;
        }

        // The storage provider comes from the control's top level, which is null when the view is
        // not attached.
        var storage = TopLevel.GetTopLevel(this)?.StorageProvider;
        if (storage is null)
        {
            return;
        }

        // The picker returns an empty list when the user cancels, and that case stops here.
        var picked = await storage.OpenFilePickerAsync(new FilePickerOpenOptions { AllowMultiple = false });
        if (picked.Count == 0)
        {
            return;
        }

        // await using keeps the stream open for the whole import and disposes it afterwards.
        await using var stream = await picked[0].OpenReadAsync();
        // A null result means nothing is added and no toast is shown.
        var imported = await _root.EditContentService.ImportFromStreamAsync(stream);
        if (imported is null)
        {
            return;
        }

        // Imported variables are appended to the edited set in the order the import returns them.
        foreach (var variable in imported.Variables)
        {
            Editing.Variables.Add(variable);
        }

        _host.ToastCopied(Strings.EnvSetToastImported);
    }

    /// <summary>
    /// Every change to the editor collection reruns Refresh for the items pane, passing the host's
    /// refresh-all and hide-editor actions as callbacks.
    /// </summary>
    private void OnEditorCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) =>
        Refresh(ItemsPane, () => _host?.RefreshAll(), () => _host?.HideEditor());

    private void Refresh(Control pane, Action refresh, Action hide)
    {
        bool hasEditor = Editing is not null;
        // The set count falls back to 0 when _root is null.
        int count = _root?.Sets.Count ?? 0;

        if (TabStrip is not null)
        {
            TabStrip.IsVisible = hasEditor;
        }

        // The last tracked set id is passed by ref so the host helper can update it. It is
        // compared with the current tree selection's id.
        Host.HandleHostSelectionLoss(ref _lastTreeSelectionSetId, TreeSelection?.Id, hasEditor, refresh, hide);
        // With no sets and no editor, the empty state shows and the pane hides. With one set and
        // no editor, the pane shows and the empty state hides.
        EmptyState.IsVisible = count == 0 && !hasEditor;
        pane.IsVisible = hasEditor || count > 0;
        Host.ApplyTemplateTip(pane, hasEditor ? Editing!.Name : null);

        // _lastShown records whether an editor was present on the previous refresh. UnbindEditor
        // therefore runs once, on the change from editing to not editing, rather than on every
        // refresh.
        if (_lastShown != hasEditor)
        {
            _lastShown = hasEditor;
            if (!hasEditor)
            {
                UnbindEditor();
            }
        }
    }
}
