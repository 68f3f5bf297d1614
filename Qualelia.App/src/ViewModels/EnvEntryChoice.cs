/*
 * Holds a vault entry and its label as one record, compared by value.
 */
namespace Qualelia.App.ViewModels;

/// <summary>
/// A vault entry paired with the display string shown in the smart-form
/// env template combo.
/// </summary>
internal sealed record EnvEntryChoice(Qualelia.Core.EntryName Entry, string Display)
{
    /// <summary>
    /// Without this override, the record's own ToString would print both members instead of just
    /// the label.
    /// </summary>
    public override string ToString() => Display;
}
