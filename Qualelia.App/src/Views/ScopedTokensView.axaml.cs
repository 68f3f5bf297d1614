/*
 * Loads the token page and adds two view behaviors: the three TokenFields stacks switch between
 * one row and one column at a 520-unit width, and closing the scope flyout returns focus to its
 * button.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

// The "Scoped Tokens" page: notes, the table or the empty state, a "New token" form, and the freshly made token shown once.
internal sealed partial class ScopedTokensView : UserControl
{
    /// <summary>
    /// At a width of 519 the fields stack; at 520 or more they stay side by side.
    /// </summary>
    private const double _fieldsStackBelow = 520d;

    public ScopedTokensView()
    {
        AvaloniaXamlLoader.Load(this);
        // The form's three fields sit in one row, and are too narrow to say anything at all in the Window's narrower end.
        Grid fields = this.FindControl<Grid>("TokenFields")!;
        // Posting at Loaded priority applies the cell changes after the current layout pass, not
        // inside the size handler.
        fields.SizeChanged += (_, e) => Dispatcher.UIThread.Post(() => Stack(fields, e.NewSize.Width < _fieldsStackBelow), DispatcherPriority.Loaded);
        // When the "Learn more" flyout closes, focus goes back to the link that opened it.
        Button learnMore = this.FindControl<Button>("LearnMoreScopes")!;
        learnMore.Flyout!.Closed += (_, _) => learnMore.Focus();
    }

    // When the field row stacks, each child takes the whole width, and Grid's columns should no longer be reserving the slots they once had.
    private static void Stack(Grid fields, bool stacked)
    {
        for (int i = 0; i < fields.Children.Count; i++)
        {
            Grid.SetColumn(fields.Children[i], stacked ? 0 : i);
            Grid.SetRow(fields.Children[i], stacked ? i : 0);
            // Stacked, child 2 goes to row 2, column 0, spanning all three columns; unstacked, it
            // returns to column 2, row 0, span 1.
            Grid.SetColumnSpan(fields.Children[i], stacked ? fields.ColumnDefinitions.Count : 1);
        }
    }
}
