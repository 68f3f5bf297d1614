/*
 * Code-behind for the approval dialog: it loads the window's markup, then calls the inherited
 * FrameCard, and takes a view model whose values and commands feed the bindings.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

/// <summary>
/// the shell approval: a small claim under the wordmark. A terminal asked qualelia to
/// run your load with its environment; this is that ask, weighed (what it gets, where
/// the command came from).
/// </summary>
internal sealed partial class ShellApprovalWindow : PromptWindow
{
    public ShellApprovalWindow() { AvaloniaXamlLoader.Load(this); FrameCard(); }

    /// <summary>
    /// Chains to the parameterless constructor so the markup is loaded before the view model
    /// becomes the DataContext.
    /// </summary>
    internal ShellApprovalWindow(ShellApprovalViewModel request) : this()
    {
        DataContext = request;
    }
}
