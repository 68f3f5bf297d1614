/*
 * Gives the four tones a log line can be shown in.
 */
namespace Qualelia.App.ViewModels;

/// <summary>How a log line reads.</summary>
internal enum LogTone
{
    Ok,
    Danger,
    Info,
    Muted,
}
