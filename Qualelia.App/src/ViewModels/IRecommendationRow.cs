using CommunityToolkit.Mvvm.Input;

namespace Qualelia.App.ViewModels;

/// <summary>
/// What a check-up card reads on no matter which card it is.
/// </summary>
internal interface IRecommendationRow
{
    /// <summary>Whether the row needs review.</summary>
    bool NeedsReview { get; }

    /// <summary>Whether the suggestion has been dismissed.</summary>
    bool IsDismissed { get; }

    /// <summary>Open the entry this is about.</summary>
    RelayCommand OpenCommand { get; }

    /// <summary>Dismiss this suggestion.</summary>
    RelayCommand DismissCommand { get; }

    /// <summary>Let the suggestion show again.</summary>
    RelayCommand ReviewAgainCommand { get; }
}
