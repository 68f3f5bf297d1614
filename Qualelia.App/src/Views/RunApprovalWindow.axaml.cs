/*
 * Loads the run-approval prompt from its markup and frames it as a card; the request-taking
 * constructor also binds its view model as the data source.
 */
using Avalonia.Markup.Xaml;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

/// <summary>
/// The prompt shown when an agent wants to run a command: the command,
/// the variables it can read, where it runs, the agent's reason, and the
/// Deny / Run once choice, drawn in the shared claim card.
/// </summary>
internal sealed partial class RunApprovalWindow : PromptWindow
{
    /// <summary>
    /// Chains to the parameterless constructor, so the markup is loaded and framed before the
    /// request becomes the DataContext.
    /// </summary>
    internal RunApprovalWindow(RunApprovalViewModel request) : this()
    {
        DataContext = request;
    }

    public RunApprovalWindow()
    {
        AvaloniaXamlLoader.Load(this);
        FrameCard();
    }
}
