/*
 * Names the five states the form can report, from Reading to Closed.
 */
namespace Qualelia.App.ViewModels;

/// <summary>
/// What the form is doing.
/// </summary>
internal enum ExportDialogState
{
    Reading,
    Unreadable,
    Previewing,
    Imported,
    Closed,
}
