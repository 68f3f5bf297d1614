/*
 * Gives the three tones a toast can take: success, information or warning.
 */
namespace Qualelia.App.ViewModels;

/// <summary>How a toast reads - green isn't safe on every background, so the colour follows the meaning.</summary>
internal enum ToastTone
{
    Success,
    Information,
    Warning,
}
