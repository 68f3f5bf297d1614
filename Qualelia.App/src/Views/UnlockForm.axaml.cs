/*
 * Binds the unlock form's four masked fields to an UnlockViewModel, sending each one's typing,
 * backspace, clear and paste to its own model methods and making Enter submit or move on. The form
 * follows whichever model is the current DataContext by moving its PropertyChanged subscription
 * when the context changes. A switch between unlock, create and restore then moves focus to the
 * field that mode needs.
 */
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Qualelia.App.Controls;
using Qualelia.App.Resources;
using Qualelia.App.ViewModels;
using System.ComponentModel;

namespace Qualelia.App.Views;

/// <summary>
/// The unlock screen's form: the unlock password, the new and confirmed password when creating a
/// vault, and the backup password when restoring one.
/// </summary>
internal sealed partial class UnlockForm : UserControl
{
    /// <summary>
    /// The model this form is subscribed to, kept so the handler can be removed from it before a
    /// new model is watched; otherwise a replaced model would still refocus this form.
    /// </summary>
    private UnlockViewModel? _watched;

    public UnlockForm()
    {
        // Must run before any Field lookup, since the named controls exist only once the XAML is
        // loaded.
        AvaloniaXamlLoader.Load(this);

        var password = Field("Password");
        password.CharacterTyped += (_, c) => Model?.Type(c);
        password.BackspacePressed += (_, _) => Model?.Backspace();
        password.ClearRequested += (_, _) => Model?.ClearPassword();
        // With nothing typed and quick unlock on offer, Enter resumes that way; otherwise it goes
        // to the password command.
        password.Submitted += (_, _) =>
        {
            // For example, with MaskedLength 0 and OffersQuickUnlock true, Enter runs
            // ResumeCommand; after one typed character it runs UnlockCommand.
            var command = Model is { MaskedLength: 0, OffersQuickUnlock: true } model
                ? model.ResumeCommand
                : Model?.UnlockCommand;
            if (command is not null) Commands.Press(command);
        };
        // With no model, a completed task is returned so the field always has something to await.
        password.Pasting = () => Model?.PasteAsync() ?? Task.CompletedTask;

        var newPassword = Field("NewPassword");
        newPassword.CharacterTyped += (_, c) => Model?.TypeNew(c);
        newPassword.BackspacePressed += (_, _) => Model?.BackspaceNew();
        newPassword.ClearRequested += (_, _) => Model?.ClearNew();
        // Enter here only moves to confirmation; creation starts only from the confirm field.
        newPassword.Submitted += (_, _) => Field("ConfirmPassword").Focus();
        newPassword.Pasting = () => Model?.PasteNewAsync() ?? Task.CompletedTask;

        var confirm = Field("ConfirmPassword");
        confirm.CharacterTyped += (_, c) => Model?.TypeConfirm(c);
        confirm.BackspacePressed += (_, _) => Model?.BackspaceConfirm();
        confirm.ClearRequested += (_, _) => Model?.ClearConfirm();
        confirm.Submitted += (_, _) => Commands.Press(Model?.CreateCommand);
        confirm.Pasting = () => Model?.PasteConfirmAsync() ?? Task.CompletedTask;

        var backup = Field("BackupPassword");
        // When Restore is null, these handlers do nothing.
        backup.CharacterTyped += (_, c) => Model?.Restore?.Type(c);
        backup.BackspacePressed += (_, _) => Model?.Restore?.Backspace();
        backup.ClearRequested += (_, _) => Model?.Restore?.ClearPassword();
        // This is not an unlock, so Enter checks the backup rather than unlocking.
        backup.Submitted += (_, _) => Commands.Press(Model?.Restore?.CheckCommand);
        backup.Pasting = () => Model?.Restore?.PasteAsync() ?? Task.CompletedTask;

        Loaded += (_, _) => FocusForm();

        DataContextChanged += (_, _) =>
        {
            // Detaching first keeps one handler per model, so a model set again does not get a
            // second subscription.
            if (_watched is not null) _watched.PropertyChanged -= OnModelChanged;
            _watched = Model;
            if (_watched is not null) _watched.PropertyChanged += OnModelChanged;

            // The new model may carry a different label, and with no model the default string is
            // used.
            LabelQuickUnlock();
        };
    }

    /// <summary>
    /// The label is set in two places because the element exists to be read in two ways: the
    /// <c>TextBlock</c> is visible text for a sighted person, the <c>AutomationProperties.Name</c>
    /// on the button is what a screen reader announces when the control takes focus. One source, so
    /// they cannot say different things.
    /// </summary>
    private void LabelQuickUnlock()
    {
        var label = Model?.QuickUnlockLabel ?? Strings.UnlockWithWindowsHello;
        AutomationProperties.SetName(this.FindControl<Button>("QuickUnlock")!, label);
        this.FindControl<TextBlock>("QuickUnlockLabel")!.Text = label;
    }

    private UnlockViewModel? Model => DataContext as UnlockViewModel;

    internal void FocusForm()
    {
        // Creating is checked before restoring, and restoring before quick unlock alone; the
        // password field is the fallback.
        Control target = Model is { IsCreating: true }
            ? Field("NewPassword")
            : Model is { IsRestoring: true }
                ? Field("BackupPassword")
                : Model is { ShowsQuickUnlockAlone: true }
                    ? this.FindControl<Button>("QuickUnlock")!
                    : Field("Password");

        // Posting at Background priority runs the focus after work already queued, so a field
        // shown by the same mode change can take it.
        Dispatcher.UIThread.Post(() => target.Focus(), DispatcherPriority.Background);
    }

    private MaskedInput Field(string name) =>
        this.FindControl<MaskedInput>(name)!;

    private void OnModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only mode changes refocus, so typing and other property updates never pull focus away.
        if (e.PropertyName is nameof(UnlockViewModel.IsCreating)
            or nameof(UnlockViewModel.IsRestoring)
            or nameof(UnlockViewModel.ShowsPasswordForm))
        {
            Announcer.Clear(this);
            FocusForm();
        }
    }
}
