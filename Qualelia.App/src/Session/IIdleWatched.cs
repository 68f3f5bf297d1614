/*
 * What the idle watcher drives: a touch for every key press or click in the app's windows, and a
 * look at the clock now and then, so whatever it watches can lock once it has gone unused long
 * enough.
 */
namespace Qualelia.App.Session;

/// <summary>Something that locks after going unused: told of each use, and asked to look at the clock.</summary>
internal interface IIdleWatched
{
    /// <summary>The person used the app just now.</summary>
    void Touch();

    /// <summary>Looks at the clock and locks if the idle time has run out.</summary>
    void Reevaluate();
}
