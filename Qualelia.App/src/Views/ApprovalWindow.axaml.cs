/*
 * Loads the approval card's markup, frames it, and binds an ApprovalViewModel so the compiled
 * bindings for request text, buttons and countdown resolve.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

/// <summary>
/// The agent permission prompt: the centred card you answer before an agent is
/// given a credential. Chrome-less and topmost.
/// </summary>
internal sealed partial class ApprovalWindow : PromptWindow
{
    public ApprovalWindow()
    {
        AvaloniaXamlLoader.Load(this);
        FrameCard();
    }

    /// <summary>
    /// Chains to the parameterless constructor, so the layout exists before the request is bound.
    /// </summary>
    internal ApprovalWindow(ApprovalViewModel request) : this()
    {
        DataContext = request;
    }
}
