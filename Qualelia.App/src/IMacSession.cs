/*
 * The macOS session as the start sees it: whether the display can draw, and a way to hear the
 * session ending (MacSession is the real one; DisplayWait waits on it).
 */
namespace Qualelia.App;

/// <summary>The display and the end of the session the app starts in.</summary>
internal interface IMacSession
{
    /// <summary>Whether the display is awake, so the toolkit can start drawing.</summary>
    bool DisplayIsAwake { get; }

    /// <summary>Runs <paramref name="ending"/> when the session ends, until the result is disposed.</summary>
    IDisposable OnEnding(Action ending);
}
