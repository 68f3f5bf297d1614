/*
 * Builds the pairing prompt window from its layout, frames its card, and binds it to a pairing
 * request supplied by the caller.
 */
using Avalonia.Controls;

using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

/// <summary>
/// Code-behind for <see cref="PairingWindow"/>. The prompt's shared
/// behaviour lives in the <see cref="PromptWindow"/> base; this class
/// loads the layout and frames the card.
/// </summary>
internal sealed partial class PairingWindow : PromptWindow
{
    /// <summary>
    /// The request constructor chains to this one, so the layout is loaded and the card framed
    /// before the DataContext is set.
    /// </summary>
    public PairingWindow()
    {
        InitializeComponent();
        FrameCard();
    }

    /// <summary>Creates the window bound to the given pairing request.</summary>
    internal PairingWindow(PairingViewModel request) : this() => DataContext = request;
}
