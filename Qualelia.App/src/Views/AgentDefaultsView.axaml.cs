/*
 * Code-behind for the agent rules card: construction only loads the markup, and the card's
 * behaviour comes from bindings to its view model.
 */
using Avalonia.Controls;

namespace Qualelia.App.Views;

/// <summary>The Agents screen's rules card — opt-in flags, the ask/allow/block segmented rows, and the "Always allow" confirmation.</summary>
/// <remarks>
/// Keep this class parameterless (<see cref="AotCompiledViews"/>).
/// </remarks>
internal sealed partial class AgentDefaultsView : UserControl
{
    public AgentDefaultsView()
    {
        // Builds the controls from the paired markup, so the named elements exist only after this
        // call returns.
        InitializeComponent();
    }
}
