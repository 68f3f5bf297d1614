/*
 * The item templates the Agents screen's markup takes from the code-built pieces: an agent row
 * (AgentActivityView.cs), a waiting request with Show the Prompt (.FilterAndRow), and a found tool with its
 * Connect button (.ItemRows). The heading over each group is a markup template, laid out as the
 * compiled-XAML piece .Heading (a section title, or the spinner and words while still looking), which
 * stays out of the build: it is decompiled output, calling the XAML compiler's own runtime
 * helpers, and the markup builds the same tree. While the view is on screen its model reads again
 * every two seconds.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.VisualTree;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class AgentActivityView
{
    /// <summary>Once the markup is loaded, its lists take the code-built templates. This runs when the
    /// view joins a logical tree, after the constructor has found the agent list (_rows).</summary>
    protected override void OnInitialized()
    {
        base.OnInitialized();
        _rows.DataTemplates.Add(new FuncDataTemplate<AgentRow>((_, _) => BuildAgentRow()));
        this.FindControl<ItemsControl>("WaitingRequests")!.ItemTemplate = new FuncDataTemplate<WaitingRow>((_, scope) => CreateActivityRow(scope));
        this.FindControl<ItemsControl>("FoundTools")!.ItemTemplate = new FuncDataTemplate<AgentRow>((_, _) => BuildFoundToolRow());
    }

    /// <summary>The model reading every two seconds while the view shows; the shell hands the page its model after it is attached.</summary>
    private AgentActivityViewModel? _watched;

    protected override void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        Watch(DataContext as AgentActivityViewModel);
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (this.IsAttachedToVisualTree())
            Watch(DataContext as AgentActivityViewModel);
    }

    protected override void OnDetachedFromVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        Watch(null);
        base.OnDetachedFromVisualTree(e);
    }

    private void Watch(AgentActivityViewModel? shown)
    {
        _watched?.Watch(false);
        _watched = shown;
        _watched?.Watch(true);
    }
}
