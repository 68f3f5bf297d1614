/*
 * Names the five filters that choose which log entries show.
 */
namespace Qualelia.App.ViewModels;

/// <summary>
/// Which log entries are shown.
/// </summary>
internal enum LogFilter
{
    All,
    Agents,
    Browser,
    You,
    Denied,
}
