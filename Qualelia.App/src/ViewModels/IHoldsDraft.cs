namespace Qualelia.App.ViewModels;

/// <summary>
/// A tab that holds something to lose if left.
/// </summary>
internal interface IHoldsDraft
{
    /// <summary>What is in the draft. Empty when there is nothing to lose.</summary>
    string UnsavedDraft { get; }
}
