/*
 * Supplies the three fixed headings the agents list groups its rows under: connected, found, and
 * still looking. The constructor is private, so the static instances are the only headings there
 * are. Each one holds a delegate rather than a string, so Title looks up its resource string on
 * every read. Only Looking has Spins set, and IsHeading is its opposite, so the view tells the
 * looking heading apart by that flag rather than by its words.
 */
using System;

namespace Qualelia.App.ViewModels;

/// <summary>A heading over a group of the agents list.</summary>
/// <remarks>
/// <see cref="Looking"/> is told apart by <see cref="Spins"/>, never by the words.
/// </remarks>
internal sealed class AgentListHeading
{
    /// <summary>
    /// Called on every read of Title. Nothing caches the text.
    /// </summary>
    private readonly Func<string> _title;

    /// <summary>
    /// Private, so no heading beyond the three static ones can exist.
    /// </summary>
    AgentListHeading(Func<string> title, bool spins)
    {
        _title = title;
        Spins = spins;
    }

    /// <summary>What this is about, as the user reads it.</summary>
    internal string Title => _title();

    /// <summary>Carries the spinner that says the list is still looking.</summary>
    internal bool Spins { get; }

    /// <summary>Every heading but the one that spins.</summary>
    internal bool IsHeading => !Spins;

    /// <summary>
    /// Reads through Title, so it reflects the resource string at the moment of the call.
    /// </summary>
    public override string ToString() => Title;

    /// <summary>Above the connected agents.</summary>
    internal static AgentListHeading Connected { get; } =
        new(static () => Resources.Strings.Connected, false);

    /// <summary>Above what was found on this computer.</summary>
    internal static AgentListHeading Found { get; } =
        new(static () => Resources.Strings.FoundOnThisComputer, false);

    /// <summary>
    /// Above the list while it is still looking for tools. <see cref="Spins"/> is
    /// what the View tells it by.
    /// </summary>
    internal static AgentListHeading Looking { get; } =
        new(static () => Resources.Strings.LookingForAIToolsOnThisComputer, true);
}
