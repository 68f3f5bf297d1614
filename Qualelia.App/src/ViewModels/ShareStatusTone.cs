/*
 * Gives the three tones a share status message can take.
 */
namespace Qualelia.App.ViewModels;

/// <summary>How a share status message reads.</summary>
internal enum ShareStatusTone
{
    Muted,
    Info,
    Ok,
}
