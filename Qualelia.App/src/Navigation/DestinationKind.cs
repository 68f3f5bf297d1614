/*
 * The screens the shell can show around an open vault: the top-level places the rail and View
 * menu list, and the settings screens beneath Settings.
 */
namespace Qualelia.App.Navigation;

/// <summary>One screen the shell shows.</summary>
internal enum DestinationKind
{
    Entries,
    EnvSets,
    AgentActivity,
    Log,
    Recommendations,
    Trash,
    Settings,
    Sharing,
    Tokens,
    Diagnostics,
}
