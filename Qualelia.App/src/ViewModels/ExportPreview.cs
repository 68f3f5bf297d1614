/*
 * Records carry export-preview rows whose text is already worded for display, with flags that tell
 * the view when optional columns should show.
 */
namespace Qualelia.App.ViewModels;

/// <summary>One row of the export preview: what a piece of the backup becomes elsewhere (the
/// data-flow table made visual). The columns hold plain English already, so the view is
/// stupid about formats.</summary>
internal sealed record ExportPreviewRow(string Item, string Lands, bool Skipped, string Note)
{
    /// <summary>
    /// An empty note hides the note column.
    /// </summary>
    internal bool HasNote => Note.Length > 0;
}

/// <summary>One line of the export preview's loss list.</summary>
internal sealed record ExportLossRow(string Item, string What)
{
    internal bool HasItem => Item.Length > 0;
}
