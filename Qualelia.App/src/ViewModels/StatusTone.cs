/*
 * Gives the four meanings a status line can carry, so its colour follows the meaning.
 */
namespace Qualelia.App.ViewModels;

/// <summary>How a status line reads - green isn't safe on every background, so the colour follows the meaning rather than being hardcoded.</summary>
internal enum StatusTone
{
    Ok,
    Pending,
    Danger,
    Muted,
}
