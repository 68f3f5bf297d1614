/*
 * Adds a Press extension to ICommand that asks CanExecute before calling Execute, so pressing a
 * command that cannot act does nothing.
 */
using System.Windows.Input;

namespace Qualelia.App;

/// <summary>The small rule the app's buttons share: do nothing when a button that cannot act was pressed.</summary>
internal static class Commands
{
    /// <summary>Execute the command when its own test allows it, and ignore the request when it does not.</summary>
    /// <param name="command">The command to press.</param>
    /// <param name="parameter">The command's parameter, when it takes one.</param>
    internal static void Press(this ICommand command, object? parameter = null)
    {
        // Both calls receive the same parameter, so the test judges exactly what would run.
        if (command.CanExecute(parameter))
        {
            command.Execute(parameter);
        }
    }
}
