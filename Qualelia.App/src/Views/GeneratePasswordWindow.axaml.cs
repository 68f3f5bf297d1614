/*
 * Code-behind of the Generate Password dialog: loads the markup; the view model's close callback
 * closes the window, and closing disposes the view model and the value it holds.
 */
using Avalonia.Controls;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

/// <summary>The Generate Password dialog.</summary>
internal sealed partial class GeneratePasswordWindow : Window
{
    public GeneratePasswordWindow()
    {
        InitializeComponent();
        Closed += (_, _) => (DataContext as IDisposable)?.Dispose();
    }

    /// <summary>A standalone dialog copying through <paramref name="clipboard"/>.</summary>
    internal static GeneratePasswordWindow Standalone(Clipboard.ClipboardCountdown clipboard)
    {
        var window = new GeneratePasswordWindow();
        window.DataContext = new GeneratePasswordViewModel(clipboard, window.Close);
        return window;
    }

    /// <summary>A dialog whose Apply puts the generated value into <paramref name="target"/>.</summary>
    internal static GeneratePasswordWindow For(Clipboard.ClipboardCountdown clipboard, GeneratorViewModel choices, Clipboard.SecretField target)
    {
        var window = new GeneratePasswordWindow();
        window.DataContext = new GeneratePasswordViewModel(clipboard, choices, target, target.TakeFrom, window.Close);
        return window;
    }
}
