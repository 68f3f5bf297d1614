/*
 * Routes unmodified Enter and Esc pressed anywhere inside a form to the commands attached to that
 * form. Setting Confirm or Cancel hooks two KeyDown handlers on the form. A tunnelling handler
 * lets Enter on a closed ComboBox confirm before the ComboBox sees it. A direct-and-bubbling
 * handler acts only on keys that no inner control handled. Esc goes through Cancel, which asks
 * Draft for unsaved input and, if there is any, hands the close to the shell's discard prompt.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Qualelia.App.ViewModels;
using Qualelia.App.Views;

namespace Qualelia.App.Controls;

/// <summary>
/// <para>Keyboard contract for form sheets. It is attached once to the sheet instead of
/// being coded again for each TextBox.</para>
///
/// <para><b>Enter</b> runs <c>Confirm</c> when it comes back up unhandled from the focused
/// control. A multi-line TextBox keeps its own Enter, and an open <c>ComboBox</c> still
/// picks its highlighted row. On a focused ComboBox whose list is closed, Enter confirms
/// before the ComboBox can use it.</para>
///
/// <para><b>Esc</b> runs <c>Cancel</c>. When the sheet has a <c>Draft</c> that reports
/// unsaved input, the shell asks before that input is discarded.</para>
///
/// <para>Modified combinations such as Shift+Enter or Shift+Esc are never mapped.</para>
/// </summary>
internal sealed class FormKeys : AvaloniaObject
{
    public static readonly AttachedProperty<ICommand?> ConfirmProperty =
        AvaloniaProperty.RegisterAttached<FormKeys, Control, ICommand?>(
            "Confirm", defaultBindingMode: BindingMode.OneWay);

    public static readonly AttachedProperty<ICommand?> CancelProperty =
        AvaloniaProperty.RegisterAttached<FormKeys, Control, ICommand?>(
            "Cancel", defaultBindingMode: BindingMode.OneWay);

    /// <summary>
    /// Snapshot of the sheet's unsaved input, asked for when Esc closes the sheet. A null
    /// answer, or no function at all, means the sheet closes without asking.
    /// </summary>
    public static readonly AttachedProperty<Func<string>?> DraftProperty =
        AvaloniaProperty.RegisterAttached<FormKeys, Control, Func<string>?>(
            "Draft", defaultBindingMode: BindingMode.OneWay);

    /// <summary>
    /// Only Confirm and Cancel attach the handlers, so a form that sets Draft alone never listens
    /// for keys.
    /// </summary>
    static FormKeys()
    {
        ConfirmProperty.Changed.AddClassHandler<Control>(Listen);
        CancelProperty.Changed.AddClassHandler<Control>(Listen);
    }

    private FormKeys() { }

    public static ICommand? GetConfirm(Control control) => control.GetValue(ConfirmProperty);
    public static void SetConfirm(Control control, ICommand? value) => control.SetValue(ConfirmProperty, value);

    public static ICommand? GetCancel(Control control) => control.GetValue(CancelProperty);
    public static void SetCancel(Control control, ICommand? value) => control.SetValue(CancelProperty, value);

    public static Func<string>? GetDraft(Control control) => control.GetValue(DraftProperty);
    public static void SetDraft(Control control, Func<string>? value) => control.SetValue(DraftProperty, value);

    /// <summary>
    /// Runs on every change of Confirm or Cancel, including a change back to null. Removing before
    /// adding keeps each handler registered once, so setting both properties or rebinding them
    /// never makes one key press run a command twice. The handlers stay after a command is cleared
    /// and then find nothing to run.
    /// </summary>
    private static void Listen(Control form, AvaloniaPropertyChangedEventArgs change)
    {
        // On the way up: the focused control gets the first chance at its own keys.
        form.RemoveHandler(InputElement.KeyDownEvent, OnKeyDown);
        // Without handledEventsToo, this handler sees only keys that the source and its ancestors
        // left unhandled. That is how an open list keeps its Enter.
        form.AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        // On the way down: a ComboBox with a closed list would otherwise take Enter for
        // itself, so the form confirms first.
        form.RemoveHandler(InputElement.KeyDownEvent, OnReturnInDropdown);
        form.AddHandler(InputElement.KeyDownEvent, OnReturnInDropdown, RoutingStrategies.Tunnel);
    }

    // Only a focused ComboBox with its list closed is handled here; an open list keeps
    // Enter for picking its row.
    private static void OnReturnInDropdown(object? sender, KeyEventArgs e)
    {
        if (sender is not Control form
            || e.Key is not (Key.Enter or Key.Return) || e.KeyModifiers != KeyModifiers.None)
        {
            return;
        }

        if (e.Source is not ComboBox { IsDropDownOpen: false })
        {
            return;
        }

        // With no Confirm, or one that cannot run, the event stays unhandled and the ComboBox
        // receives Enter as usual.
        if (GetConfirm(form) is { } confirm && confirm.CanExecute(null))
        {
            confirm.Execute(null);
            e.Handled = true;
        }
    }

    private static void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (sender is not Control form || e.KeyModifiers != KeyModifiers.None)
        {
            return;
        }

        switch (e.Key)
        {
            case Key.Enter or Key.Return:
                // A multi-line TextBox that reached here without handling Enter still keeps it, so
                // the sheet never confirms from inside one.
                if (e.Source is TextBox { AcceptsReturn: true }
                    || GetConfirm(form) is not { } confirm || !confirm.CanExecute(null))
                {
                    return;
                }

                confirm.Execute(null);
                e.Handled = true;
                return;

            case Key.Escape:
                if (GetCancel(form) is { } cancel && cancel.CanExecute(null))
                {
                    // Esc counts as handled as soon as the discard prompt is shown, even though
                    // the sheet stays open if the input is kept.
                    Cancel(form, cancel);
                    e.Handled = true;
                }
                return;
        }
    }

    private static void Cancel(Control form, ICommand cancel)
    {
        // Unsaved input goes through the shell's discard prompt; the sheet cancels only
        // once the input is let go.
        if (GetDraft(form)?.Invoke() is { } draft)
        {
            var shell = form.FindAncestorOfType<ShellView>()?.DataContext as ShellViewModel;
            // Outside a ShellView, or when its DataContext is not a ShellViewModel, there is
            // nobody to ask, so the sheet cancels at once and the input is dropped.
            if (shell is not null)
            {
                // Cancel runs later, only from the prompt's callback; its CanExecute was checked
                // before the prompt and is not checked again.
                shell.AskDiscard(draft, () => cancel.Execute(null), null);
                return;
            }
        }
        cancel.Execute(null);
    }
}
