/*
 * Builds and drives the panel for composing a new vault item. The row template turns each field
 * view model into a labelled row holding a name editor, a masked or plain value input, a remove
 * button and an error line, all wired by data binding. Button clicks and key presses go to the
 * view model held in _vm, which is refreshed whenever DataContext changes. Saving calls Create on
 * the view model and then persists the result through the app services, and the main window
 * receives the saved item only after both succeed. If persisting fails, the error line's retry
 * runs the same save path again and its discard pops the sheet.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Qualelia.App.Controls;
using Qualelia.App.Resources;
using Qualelia.App.ViewModels;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace Qualelia.App.Views
{
    /// <summary>
    /// The manual-item composer. Pushed on the Vault nav dock
    /// by <see cref="VaultsPanel.DashboardView"/>'s "New item" button (via the shell's
    /// <see cref="IShellNavigation"/>), and also the panel the picker's sheet-overlay hosts
    /// (<see cref="VaultsPanel"/> backs that as a cross-fade card — the design inlines
    /// this on top of the Manage picker, the port's nav-dock treatment is to stack the panels instead).
    /// Sink-backed fields: every Reveal/Copy machine routes through an in-process sink over this
    /// panel's own <see cref="NewItemSheetViewModel"/> rows — the plaintext never leaves the app.
    /// Each row is a named field plus a <see cref="MaskedInput"/> (the header input-with-trailing
    /// icons) plus a remove button; "Add field" appends a new row. The footer is "Save to
    /// vault" (disabled until the name and ≥1 field are non-blank — the Save gate is
    /// "a name + at least one field"; the "no blank values" rule is enforced at save time, not gating
    /// this button, since a blank value is already blocked from persisting) + "Cancel".
    ///
    /// On save: the VM-level create runs first (re-validates blank/duplicate-name rules);
    /// then the vault lock + save-time TOTP persistence (all-or-nothing). A
    /// create or save-time persistence failure surfaces an inline error + "Try again"/"Discard" — the
    /// backing unsaved row stays (nothing pops the sheet on a failure). On success the saved item opens
    /// the standard detail panel and the sheet pops.
    /// </summary>
    internal sealed partial class NewItemSheet : UserControl
    {
        /// <summary>
        /// Row template for the composer's field list: a labelled <see cref="FieldRow"/> with a remove
        /// action, the field-name editor, a masked or plain value input, and an inline validation line.
        /// </summary>
        internal static readonly FuncDataTemplate<SecretFieldViewModel> FieldRowTemplate =
            new((_, _) => BuildFieldRow());

        /// <summary>
        /// Typed view of DataContext. It is null when the context is not a NewItemSheetViewModel,
        /// and then every handler does nothing.
        /// </summary>
        private NewItemSheetViewModel? _vm;

        public NewItemSheet()
        {
            InitializeComponent();

            // The null-conditional keeps a click harmless until a matching DataContext arrives.
            AddFieldButton.Click += delegate { _vm?.AddRow(); };
            SaveButton.Click += OnSaveClick;
            // Cancel pops the sheet by its "new-item" key. If the top level is not the main
            // window, the cast yields null and nothing happens.
            CancelButton.Click += delegate { (TopLevel.GetTopLevel(this) as QualeliaMainWindow)?.PopSheet("new-item"); };
            // The handler is registered on the control itself, so key presses that bubble up from
            // any child editor reach it.
            KeyDown += OnKeyDown;
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            _vm = DataContext as NewItemSheetViewModel;
            // Clearing here drops any error left from a previous view model, so it is not shown
            // against the new rows.
            ErrorLine.Clear();
            base.OnDataContextChanged(e);
        }

        // MARK: Field rows

        private static FieldRow BuildFieldRow()
        {
            var row = new FieldRow();
            // Bindings resolve against each row's SecretFieldViewModel, which the template sets as
            // the row's DataContext.
            row.Bind(FieldRow.LabelProperty, new Binding("Name"));
            row.Classes.Add("item-field");
            row.Classes.Add("adaptive");
            // The "named" class is on exactly when the name is editable, which mirrors the name
            // box's visibility below.
            row.BindClass("named", new Binding("!IsNameLocked"), null);

            var remove = new Button();
            remove.Classes.Add("icon");
            remove.Classes.Add("ghost");
            remove.Classes.Add("sm");
            remove.Classes.Add("remove-row");
            remove.Bind(Button.CommandProperty, new Binding("RemoveCommand"));
            // StringFormat inserts DisplayName into the localized remove text, so the tooltip and
            // the accessible name both identify the row.
            remove.Bind(ToolTip.TipProperty, new Binding("DisplayName") { StringFormat = Strings.RemoveValue });
            remove.Bind(AutomationProperties.NameProperty, new Binding("DisplayName") { StringFormat = Strings.RemoveValue });
            remove.Content = new KpIcon { Icon = "x", Size = 14 };
            row.Actions = remove;

            var nameBox = new TextBox
            {
                Width = 150,
                Margin = new Thickness(0, 0, 8, 0),
                PlaceholderText = "STRIPE_SECRET_KEY",
            };
            nameBox.Classes.Add("bare");
            nameBox.Classes.Add("mono");
            // A locked name hides this editor, and the row label still shows the name through the
            // Label binding.
            nameBox.Bind(Visual.IsVisibleProperty, new Binding("!IsNameLocked"));
            nameBox.Bind(TextBox.TextProperty, new Binding("Name"));
            AutomationProperties.SetName(nameBox, Strings.FieldName);

            var maskedValue = new MaskedInput { AllowsPaste = true };
            maskedValue.Classes.Add("bare");
            // Exactly one of the two value inputs is visible in each row, chosen by IsSecret.
            // Secret values are held in Sink, not in the string Value.
            maskedValue.Bind(Visual.IsVisibleProperty, new Binding("IsSecret"));
            maskedValue.Bind(MaskedInput.SinkProperty, new Binding("Sink"));
            // MaskedLength follows the sink's length, so the masked display tracks how much the
            // sink holds.
            maskedValue.Bind(MaskedInput.MaskedLengthProperty, new Binding("Sink.Length"));
            AutomationProperties.SetName(maskedValue, Strings.FieldValue);

            var plainValue = new TextBox();
            plainValue.Classes.Add("bare");
            plainValue.Bind(Visual.IsVisibleProperty, new Binding("!IsSecret"));
            plainValue.Bind(TextBox.TextProperty, new Binding("Value"));
            plainValue.Bind(AutomationProperties.NameProperty, new Binding("DisplayName"));

            // Both inputs share one Panel cell and overlap, so visibility alone decides which one
            // shows.
            var valuePanel = new Panel { Children = { maskedValue, plainValue } };
            // Column 1 is the star column, so the value fills the width left over after the
            // 150-wide name box.
            Grid.SetColumn(valuePanel, 1);

            var editors = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                Children = { nameBox, valuePanel },
            };

            var error = new TextBlock { TextWrapping = TextWrapping.Wrap };
            error.Classes.Add("caption");
            error.Classes.Add("danger");
            error.Bind(Visual.IsVisibleProperty, new Binding("HasError"));
            // Error feeds both Announcer.Says and the visible text.
            error.Bind(Announcer.SaysProperty, new Binding("Error"));
            error.Bind(TextBlock.TextProperty, new Binding("Error"));

            row.Content = new StackPanel { Spacing = 4, Children = { editors, error } };
            return row;
        }

        // MARK: Keyboard (new-item sheet · macOS keyboard & a11y carry)

        // Escape from any focused control in the sheet cancels the sheet (shared-helper tunnel handler);
        // ⌘Return only acts with Save armed (Avalonia swallows the chord in a TextBox without the
        // interception — same carry as VaultSecretPanel).
        private void OnKeyDown(object? sender, KeyEventArgs e)
        {
            // Cancel is tried first, so a key that HandleCancel accepts never reaches the save
            // check.
            if (KeyboardShortcuts.HandleCancel(e, CancelButton))
            {
                e.Handled = true;
                return;
            }
            // IsEnabled is read at key time, so the shortcut obeys the same gate as the button.
            // While Save is disabled, the key is left unhandled.
            if (SaveButton is { IsEnabled: true } save && KeyboardShortcuts.Matches(e, Key.Enter))
            {
                e.Handled = true;
                OnSaveClick(save, e);
            }
        }

        // MARK: Save

        private void OnSaveClick(object? sender, RoutedEventArgs e)
        {
            // Create returns null when the view model rejects the input. In that case the sheet
            // and the error line stay as they are.
            if (_vm is null || _vm.Create() is not { } created)
            {
                return;  // Save is disabled while invalid; a VM-level race (e.g. a duplicate-name edit) is a silent no-op
            }
            // Totps is passed along with the created item so both are persisted in the same call.
            // A false return keeps the sheet open with its rows intact.
            if (!QualeliaServices.Current.PersistCreatedItem(created, _vm.Totps))
            {
                ShowSaveError(Strings.NewItemSaveErrorMessage);
                return;
            }
            // The message and both callbacks are reset before the hand-off, so a later reuse of
            // this sheet shows no stale retry or discard.
            ErrorLine.Clear();
            ErrorLine.Retry = null;
            ErrorLine.Discard = null;
            (TopLevel.GetTopLevel(this) as QualeliaMainWindow)?.NewItemSaved(created, _vm.Kind, _vm.Totps);
        }

        private void ShowSaveError(string message)
        {
            ErrorLine.Says = message;
            // Retry calls OnSaveClick again with a fresh RoutedEventArgs. It reruns Create and
            // persisting from the current rows rather than replaying the failed item.
            ErrorLine.Retry = () => OnSaveClick(this, new RoutedEventArgs());
            // Discard uses the same pop as Cancel and drops the unsaved composition.
            ErrorLine.Discard = () => (TopLevel.GetTopLevel(this) as QualeliaMainWindow)?.PopSheet("new-item");
        }
    }
}
