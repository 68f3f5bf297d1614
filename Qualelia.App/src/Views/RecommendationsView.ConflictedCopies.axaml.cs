/*
 * Builds, in code, the row shown for a copy kept after a conflicting save. Each built row binds
 * its text blocks and buttons by property name to the item's data context: a summary, the review
 * text, an error message, visibility flags and three commands. The flags shape a simple flow. The
 * review button shows while OffersReview is true. Once IsReviewed is true, the review text, Cancel
 * and Merge appear. Cancel and Merge stay disabled unless IsIdle is true.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Qualelia.App.Controls;
using Qualelia.App.Resources;

namespace Qualelia.App.Views;

internal sealed partial class RecommendationsView : UserControl
{
    private static readonly FuncTemplate<Control> GroupedRowsTemplate = new(() => new GroupedRows());

    /// <summary>
    /// The template accepts any object and does not check its type, so the item must expose every
    /// path named in the bindings below.
    /// </summary>
    private static readonly FuncDataTemplate<object> ConflictedCopyTemplate =
        new((_, nameScope) => CreateConflictedCopyRow(nameScope));

    /// <summary>
    /// Each call builds a new control tree, so no controls are shared between rows.
    /// </summary>
    private static Control CreateConflictedCopyRow(INameScope nameScope)
    {
        var row = new FieldRow();
        row.Classes.Add("wide");

        var content = new StackPanel { Spacing = 8 };
        row.Content = content;

        var summary = new TextBlock();
        content.Children.Add(summary);
        MachineRuns.SetInText(summary, true);
        summary.Classes.Add("size-13");
        summary.TextWrapping = TextWrapping.Wrap;
        // Binding to the resource observable, rather than reading the resource once, lets the
        // colour follow later changes to that resource.
        summary.Bind(TextBlock.ForegroundProperty, summary.GetResourceObservable("KpTextSecondary"));
        summary.Bind(TextBlock.TextProperty, new Binding("Name"));

        var explanation = new TextBlock();
        content.Children.Add(explanation);
        explanation.Classes.Add("caption");
        explanation.TextWrapping = TextWrapping.Wrap;
        // This caption is fixed text rather than a binding, so it reads the same for every
        // conflicted copy.
        explanation.Text = Strings.ASyncToolKeptThisCopyBecauseTwoDevicesSavedAtOnce;

        var review = new TextBlock();
        content.Children.Add(review);
        review.Name = "ConflictedCopyReview";
        // Registering in the name scope passed in for this row lets the control be found by this
        // name inside the row.
        nameScope.Register("ConflictedCopyReview", review);
        review.Classes.Add("size-13");
        review.TextWrapping = TextWrapping.Wrap;
        review.Bind(TextBlock.ForegroundProperty, review.GetResourceObservable("KpTextPrimary"));
        review.Bind(TextBlock.TextProperty, new Binding("Review"));
        review.Bind(Visual.IsVisibleProperty, new Binding("IsReviewed"));

        var error = new TextBlock();
        content.Children.Add(error);
        error.Classes.Add("caption");
        error.TextWrapping = TextWrapping.Wrap;
        error.Bind(TextBlock.ForegroundProperty, error.GetResourceObservable("KpDanger"));
        error.Bind(TextBlock.TextProperty, new Binding("Message"));
        // HasMessage decides visibility separately from Message, so the two must be kept
        // consistent by the data context.
        error.Bind(Visual.IsVisibleProperty, new Binding("HasMessage"));

        var actions = new StackPanel();
        content.Children.Add(actions);
        actions.Orientation = Orientation.Horizontal;
        actions.Spacing = 8;

        var reviewButton = new Button();
        actions.Children.Add(reviewButton);
        reviewButton.Name = "ReviewConflictedCopy";
        nameScope.Register("ReviewConflictedCopy", reviewButton);
        reviewButton.Classes.Add("sm");
        reviewButton.Content = Strings.ReviewAndMerge;
        // The button is hidden rather than disabled, so it takes no space when reviewing is
        // unavailable.
        reviewButton.Bind(Visual.IsVisibleProperty, new Binding("OffersReview"));
        reviewButton.Bind(Button.CommandProperty, new Binding("ReviewChangesCommand"));

        var cancelButton = new Button();
        actions.Children.Add(cancelButton);
        cancelButton.Name = "CancelConflictedCopy";
        nameScope.Register("CancelConflictedCopy", cancelButton);
        cancelButton.Classes.Add("sm");
        cancelButton.Classes.Add("ghost");
        cancelButton.Content = Strings.Cancel;
        cancelButton.Bind(Visual.IsVisibleProperty, new Binding("IsReviewed"));
        // Stays visible but greyed out while IsIdle is false, so it cannot be pressed during that
        // time.
        cancelButton.Bind(InputElement.IsEnabledProperty, new Binding("IsIdle"));
        cancelButton.Bind(Button.CommandProperty, new Binding("CancelReviewCommand"));

        var mergeButton = new Button();
        actions.Children.Add(mergeButton);
        mergeButton.Name = "MergeConflictedCopy";
        nameScope.Register("MergeConflictedCopy", mergeButton);
        mergeButton.Classes.Add("sm");
        mergeButton.Content = Strings.Merge;
        mergeButton.Bind(Visual.IsVisibleProperty, new Binding("IsReviewed"));
        mergeButton.Bind(InputElement.IsEnabledProperty, new Binding("IsIdle"));
        mergeButton.Bind(Button.CommandProperty, new Binding("MergeCommand"));

        return row;
    }
}
