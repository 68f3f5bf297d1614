/*
 * Code-behind for the linked-secrets approval prompt: it loads the markup, frames the card and
 * binds a request as the data context.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

/// <summary>
/// The Trust UI's "set" modal: framed Allow once / Deny, both rows always present.
/// Built per <see cref="SetApprovalViewModel"/>. It is otherwise a <see cref="PromptWindow"/> like every other surface.
/// </summary>
internal sealed partial class SetApprovalWindow : PromptWindow
{
    public SetApprovalWindow()
    {
        AvaloniaXamlLoader.Load(this);
        FrameCard();
    }

    /// <summary>
    /// Chains to the parameterless constructor, so the markup is loaded and FrameCard has run
    /// before DataContext is assigned.
    /// </summary>
    internal SetApprovalWindow(SetApprovalViewModel request) : this() => DataContext = request;
}
