/*
 * Builds the save prompt window: the request constructor first chains to the parameterless one,
 * which loads the markup and calls FrameCard, and then makes the request the data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

using Qualelia.App.Controls;
using Qualelia.App.Resources;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

/// <summary>The save prompt: the agent's ask for one value, and the place the human gives it.</summary>
internal sealed partial class SaveValueWindow : PromptWindow
{
    public SaveValueWindow()
    {
        AvaloniaXamlLoader.Load(this);
        FrameCard();
    }

    /// <summary>Builds the prompt bound to its request.</summary>
    /// <param name="request">The save request the prompt shows.</param>
    internal SaveValueWindow(SaveValueViewModel request) : this()
    {
        // The markup's compiled bindings are typed to SaveValueViewModel, so every bound field,
        // command and countdown reads from this request.
        DataContext = request;
    }
}
