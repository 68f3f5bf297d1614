/*
 * An attached command a control runs when it is double-tapped, beside its own Command for a single
 * click (a stage segment loads on a click and splits on a double tap).
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Input;

namespace Qualelia.App.Controls;

/// <summary>Runs a command on a double tap.</summary>
public static class DoubleTapCommand
{
    public static readonly AttachedProperty<ICommand?> CommandProperty =
        AvaloniaProperty.RegisterAttached<InputElement, ICommand?>("Command", typeof(DoubleTapCommand));

    static DoubleTapCommand() =>
        CommandProperty.Changed.AddClassHandler<InputElement>((element, e) =>
        {
            element.DoubleTapped -= OnDoubleTapped;
            if (e.NewValue is ICommand) element.DoubleTapped += OnDoubleTapped;
        });

    public static ICommand? GetCommand(InputElement element) => element.GetValue(CommandProperty);

    public static void SetCommand(InputElement element, ICommand? value) => element.SetValue(CommandProperty, value);

    private static void OnDoubleTapped(object? sender, TappedEventArgs e)
    {
        if (sender is InputElement element && GetCommand(element) is { } command && command.CanExecute(null))
        {
            command.Execute(null);
            e.Handled = true;
        }
    }
}
