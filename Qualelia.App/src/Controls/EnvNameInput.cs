/*
 * Attached properties turn an ordinary TextBox into a setting-name box. Setting Paste on a box
 * hooks two handlers. A tunnelling text-input handler rewrites each keystroke through
 * EnvNameTyping.Inserted, cuts it at the first '=', and moves focus to the box held in ValueInput.
 * A paste handler runs the Paste command in place of the box's own paste. Only changes to Paste
 * attach the handlers, and ValueInput is read when a keystroke arrives.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Controls;

/// <summary>The one typing rule for a box that NAMES a setting, attached so the rule is one rule and not the page's re-wrote to it:
/// typed text goes through the name rule, and an equals sign moves focus to the value box. A paste is handed to the attached
/// <see cref="PasteProperty"/> command instead of the box's own paste.</summary>
internal sealed class EnvNameInput : AvaloniaObject
{
    /// <summary>The command a paste into the box runs instead of the box's own paste. Null leaves the paste to the box.</summary>
    public static readonly AttachedProperty<ICommand?> PasteProperty =
        AvaloniaProperty.RegisterAttached<EnvNameInput, TextBox, ICommand?>("Paste");

    /// <summary>The box a typed '=' moves focus to; null on a box with no second half.</summary>
    public static readonly AttachedProperty<InputElement?> ValueInputProperty =
        AvaloniaProperty.RegisterAttached<EnvNameInput, TextBox, InputElement?>("ValueInput");

    public static ICommand? GetPaste(TextBox box) => box.GetValue(PasteProperty);
    public static void SetPaste(TextBox box, ICommand? value) => box.SetValue(PasteProperty, value);

    public static InputElement? GetValueInput(TextBox box) => box.GetValue(ValueInputProperty);
    public static void SetValueInput(TextBox box, InputElement? value) => box.SetValue(ValueInputProperty, value);

    static EnvNameInput()
    {
        // This runs on every change of Paste on any TextBox, a change to null included, so the
        // handlers stay hooked and OnPasting decides each paste on its own.
        PasteProperty.Changed.AddClassHandler<TextBox>(Listen);
    }

    private EnvNameInput() { }

    /// <remarks><see cref="RoutingStrategies.Tunnel"/> outranks the platform's own raw-text handling, which is what lets
    /// handling the input here take precedence over it.</remarks>
    private static void Listen(TextBox box, AvaloniaPropertyChangedEventArgs change)
    {
        // Removing each handler before adding it keeps a single copy when Paste changes more than
        // once on the same box.
        box.RemoveHandler(InputElement.TextInputEvent, OnTextInput);
        box.AddHandler(InputElement.TextInputEvent, OnTextInput, RoutingStrategies.Tunnel);
        box.RemoveHandler(TextBox.PastingFromClipboardEvent, OnPasting);
        box.AddHandler(TextBox.PastingFromClipboardEvent, OnPasting, RoutingStrategies.Direct | RoutingStrategies.Bubble);
    }

    private static void OnTextInput(object? sender, TextInputEventArgs e)
    {
        if (sender is not TextBox box || e.Text is not { } typed) { return; }

        int cut = typed.IndexOf('=', StringComparison.Ordinal);
        string text = box.Text ?? string.Empty;
        // The selection ends are put in order because a backward selection has SelectionStart past
        // SelectionEnd.
        int start = Math.Min(box.SelectionStart, box.SelectionEnd);
        int end = Math.Max(box.SelectionStart, box.SelectionEnd);

        // Everything from the first '=' on is dropped and focus moves to the value box instead; the part before it goes
        // through the name rule against the text the selection leaves behind.
        string folded = EnvNameTyping.Inserted(text.Remove(start, Math.Min(end, text.Length) - start), start, cut < 0 ? typed : typed[..cut]);

        // An empty result from Inserted marks the keystroke handled so the box inserts nothing;
        // otherwise the rewritten text goes on to the box's own handling in place of what was
        // typed.
        if (folded.Length == 0)
        {
            // Nothing of the keystroke is left to insert.
            e.Handled = true;
        }
        else
        {
            e.Text = folded;
        }

        if (cut >= 0)
        {
            // Focus moves only when an '=' was typed, and a box with no ValueInput keeps focus.
            GetValueInput(box)?.Focus(NavigationMethod.Tab);
        }
    }

    /// <summary>Hands the paste to the box's attached command, if it has one, in place of the box's own paste.</summary>
    private static void OnPasting(object? sender, RoutedEventArgs e)
    {
        if (sender is not TextBox { } box)
        {
            return;
        }

        if (GetPaste(box) is not { } command)
        {
            return;
        }

        // The paste is marked handled even when CanExecute says no, so a box with a command never
        // falls back to its own paste.
        e.Handled = true;
        if (command.CanExecute(null))
        {
            command.Execute(null);
        }
    }
}
