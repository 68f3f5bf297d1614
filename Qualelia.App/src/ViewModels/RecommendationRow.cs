/*
 * One key left in an item's notes, as a row of the security page: moved into a protected field of
 * the item by Move, selected for the bulk move, or dismissed. Its commands hand the row back to
 * the owning RecommendationsViewModel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.Core.Recommendations;

namespace Qualelia.App.ViewModels;

internal sealed partial class RecommendationRow : ObservableObject, IRecommendationRow
{
    internal RecommendationRow(RecommendationsViewModel owner, NoteKey key, bool isDismissed)
    {
        Key = key;
        IsDismissed = isDismissed;
        Entry = owner.Named(key.Entry) ?? key.Entry.Title;
        OpenCommand = new RelayCommand(() => owner.Open(this));
        MoveCommand = new RelayCommand(() => owner.Move([this]), () => NeedsReview);
        // Moving to a project's stage takes the project editor, which is not in the build yet.
        AskMoveToStageCommand = new RelayCommand(() => { }, () => false);
        DismissCommand = new RelayCommand(() => owner.Dismiss(this));
        ReviewAgainCommand = new RelayCommand(() => owner.ReviewAgain(this));
    }

    internal NoteKey Key { get; }

    public string Entry { get; }

    /// <summary>The field the key would move to.</summary>
    public string Name => Key.Name;

    public string Caption => UseText.GoesIn(Entry);

    public bool HasCaption => Caption.Length > 0;

    /// <summary>Whether the row is chosen for Move selected.</summary>
    [ObservableProperty]
    public partial bool IsSelected { get; set; }

    public bool IsDismissed { get; }

    public bool NeedsReview => !IsDismissed;

    public RelayCommand OpenCommand { get; }

    public RelayCommand MoveCommand { get; }

    public RelayCommand AskMoveToStageCommand { get; }

    public RelayCommand DismissCommand { get; }

    public RelayCommand ReviewAgainCommand { get; }
}
