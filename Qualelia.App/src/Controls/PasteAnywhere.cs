/*
 * Provides an attached Command property that, once set on a control, makes a paste keystroke
 * pressed in that control or any descendant run the command. The accepted keystrokes come from the
 * platform's hotkey configuration, read fresh on each press. Presses that start in a TextBox or
 * MaskedInput, presses already handled, and commands that cannot execute are all left alone.
 */
using System.Linq;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace Qualelia.App.Controls;

/// <summary>
/// Runs a control's command on the platform's paste gestures (from the platform hotkey
/// configuration), once per key press and not from editing boxes, where the gesture pastes
/// into the field like every other editor.
/// </summary>
internal sealed class PasteAnywhere : AvaloniaObject
{
    public static readonly AttachedProperty<ICommand?> CommandProperty =
        AvaloniaProperty.RegisterAttached<PasteAnywhere, Control, ICommand?>("Command");

    static PasteAnywhere()
    {
        CommandProperty.Changed.AddClassHandler<Control>(Listen);
    }

    /// <summary>
    /// The private constructor means the class is only used through its static members.
    /// </summary>
    private PasteAnywhere()
    {
    }

    public static ICommand? GetCommand(Control control) =>
        control.GetValue(CommandProperty);

    public static void SetCommand(Control control, ICommand? value) =>
        control.SetValue(CommandProperty, value);

    /// <summary>
    /// This runs on every change, including a change to null. Afterwards the handler stays
    /// attached, and OnKeyDown finds no command and does nothing.
    /// </summary>
    private static void Listen(Control control, AvaloniaPropertyChangedEventArgs change)
    {
        // Removed first so the handler is attached once; the gestures are read at press time.
        control.RemoveHandler<KeyEventArgs>(InputElement.KeyDownEvent, OnKeyDown);
        // Bubble lets presses from descendants reach the control. Direct covers events raised on
        // the control itself.
        control.AddHandler<KeyEventArgs>(
            InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Bubble | RoutingStrategies.Direct);
    }

    private static void OnKeyDown(object? sender, KeyEventArgs e)
    {
        // With no application or platform settings the list is empty, so no press ever matches.
        var gestures = Application.Current?.PlatformSettings?.HotkeyConfiguration.Paste ?? [];
        if (e.Handled || sender is not Control control
            // Ctrl+V stays the caret's keystroke inside editing boxes.
            || e.Source is TextBox or MaskedInput
            || !gestures.Any(gesture => gesture.Matches(e))
            || GetCommand(control) is not { } command || !command.CanExecute(null))
        {
            return;
        }

        // Marking the press handled stops it from bubbling on, so an ancestor with its own Command
        // does not run it a second time.
        e.Handled = true;
        command.Execute(null);
    }
}
