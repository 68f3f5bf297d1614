/*
 * Holds one vault choice: the path a tool call addresses, with Label shown in pickers.
 */
namespace Qualelia.App.ViewModels;

/// <summary>One configured vault a tool call can address: its path, and the sentence the choice shows.</summary>
internal sealed record AgentVaultChoice(string Path, string Label)
{
    /// <summary>
    /// The picker displays Label, never the path.
    /// </summary>
    public override string ToString() => Label;
}
