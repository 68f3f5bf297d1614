/*
 * Loads the card's markup, frames it, and binds it to a request whose view model supplies the
 * allow and deny commands.
 */
using Avalonia.Markup.Xaml;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

/// <summary>
/// The card on which a terminal's request to change a vault is allowed or
/// denied. It is a <see cref="PromptWindow"/>; the decision itself lives in
/// the <see cref="TerminalEditViewModel"/> it is bound to.
/// </summary>
internal sealed partial class TerminalEditWindow : PromptWindow
{
    public TerminalEditWindow()
    {
        AvaloniaXamlLoader.Load(this);
        FrameCard();
    }

    /// <summary>
    /// Runs the parameterless constructor first, so the markup is loaded and framed before the
    /// request becomes the binding source.
    /// </summary>
    internal TerminalEditWindow(TerminalEditViewModel request) : this()
    {
        DataContext = request;
    }
}
