/*
 * Holds one conflicted copy's path, review text, busy flag and message, and passes itself to the
 * owning view model for the review and merge commands.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Qualelia.App.ViewModels;

// One provider-sync conflicted copy of the database, listed by the RecommendationsViewModel.
// Review is offered only while no review is present and the row is idle; Cancel review exists
// only in the reviewed state, to back out before merging.
internal sealed partial class ConflictedCopyRow : ObservableObject
{
    RecommendationsViewModel owner;

    public ConflictedCopyRow(RecommendationsViewModel owner, string path)
    {
        this.owner = owner;
        Path = path;
        // Name keeps only the last path segment, so a path ending in a separator gives an empty
        // name.
        Name = System.IO.Path.GetFileName(path);
    }

    internal string Path { get; }

    public string Name { get; }

    /// <summary>
    /// Any non-null Review, even an empty string, counts as reviewed and hides the Review action.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsReviewed), nameof(OffersReview))]
    public partial string? Review { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(OffersReview), nameof(IsIdle))]
    public partial bool Busy { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMessage))]
    public partial string? Message { get; set; }

    public bool IsReviewed => Review is not null;

    public bool OffersReview => Review is null && !Busy;

    public bool IsIdle => !Busy;

    public bool HasMessage => !string.IsNullOrEmpty(Message);

    [RelayCommand]
    Task ReviewChangesAsync() => owner.ReviewAsync(this);

    [RelayCommand]
    Task MergeAsync() => owner.MergeAsync(this);

    /// <summary>
    /// Clearing Review re-raises OffersReview, so an idle row offers Review again.
    /// </summary>
    [RelayCommand]
    void CancelReview() => Review = null;
}
