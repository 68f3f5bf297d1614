/*
 * One project tag another program took off an item, as a row of the security page. Restore opens
 * a short form naming the tag to add back; confirming it puts the tag on the item again through
 * the owning RecommendationsViewModel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.Core.Recommendations;

namespace Qualelia.App.ViewModels;

internal sealed partial class LostTagRow : ObservableObject, IRecommendationRow
{
    internal LostTagRow(RecommendationsViewModel owner, LostProjectTag lost, bool isDismissed)
    {
        Lost = lost;
        IsDismissed = isDismissed;
        Entry = owner.Named(lost.Entry) ?? lost.Entry.Title;
        OpenCommand = new RelayCommand(() => owner.Open(this));
        RestoreCommand = new RelayCommand(() => IsRestoreFormOpen = true);
        ConfirmRestoreCommand = new RelayCommand(() => owner.Restore(this));
        CancelRestoreCommand = new RelayCommand(() => IsRestoreFormOpen = false);
        DismissCommand = new RelayCommand(() => owner.Dismiss(this));
        ReviewAgainCommand = new RelayCommand(() => owner.ReviewAgain(this));
    }

    internal LostProjectTag Lost { get; }

    public string Entry { get; }

    /// <summary>The tag as it was.</summary>
    public string Value => Lost.Tag;

    public string Description => $"Taken off {Entry}" + (Lost.Protects ? "; agent requests for it are no longer asked live" : string.Empty);

    public string ToolTip => RecommendationsViewModel.Shown(Lost.Entry);

    public string AccessibleName => $"{Value} on {Entry}, {(IsDismissed ? "dismissed" : "needs review")}";

    /// <summary>What Restore adds back.</summary>
    public IReadOnlyList<string> RestoreValues => [Lost.Tag];

    [ObservableProperty]
    public partial bool IsRestoreFormOpen { get; set; }

    public bool IsDismissed { get; }

    public bool NeedsReview => !IsDismissed;

    public bool IsPending => NeedsReview;

    public RelayCommand OpenCommand { get; }

    public RelayCommand RestoreCommand { get; }

    public RelayCommand ConfirmRestoreCommand { get; }

    public RelayCommand CancelRestoreCommand { get; }

    public RelayCommand DismissCommand { get; }

    public RelayCommand ReviewAgainCommand { get; }
}
