/*
 * Builds the always-on-top credential prompt: the markup is loaded and framed first, then the
 * given ItemPickViewModel becomes the data context that every compiled binding in the window
 * reads.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using Qualelia.App.Controls;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

/// <summary>
/// The small window an agent's ask wears: who asks, why, which of the
/// matching items to send (content follows <see cref="ItemPickViewModel"/>),
/// and the deny / allow once / always allow decision.
/// </summary>
internal sealed partial class ItemPickWindow : PromptWindow
{
    public ItemPickWindow()
    {
        AvaloniaXamlLoader.Load(this);
        FrameCard();
    }

    /// <summary>
    /// Chaining to the parameterless constructor loads the markup and frames the card before the
    /// request is set as the data context.
    /// </summary>
    internal ItemPickWindow(ItemPickViewModel request) : this()
    {
        DataContext = request;
    }
}
