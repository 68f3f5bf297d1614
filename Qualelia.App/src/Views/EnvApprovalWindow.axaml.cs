/*
 * Loads the window's markup and, when given a view model, makes it the binding source for every
 * control.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Qualelia.App.ViewModels;
using Avalonia.Interactivity;

namespace Qualelia.App.Views;

internal sealed partial class EnvApprovalWindow : PromptWindow
{
    // XAML-designer parameterless ctor; real windows use EnvApprovalWindow(EnvApprovalViewModel).
    public EnvApprovalWindow() { InitializeComponent(); FrameCard(); }

    /// <summary>
    /// Chaining to this() builds the controls before DataContext is set.
    /// </summary>
    internal EnvApprovalWindow(EnvApprovalViewModel request) : this() => DataContext = request;
}
