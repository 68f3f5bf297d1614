/*
 * Find (⌘F) asks the items screen to bring its search box into view before the keyboard goes there.
 */
using Avalonia.Controls;

namespace Qualelia.App.Views;

internal sealed partial class EntriesView
{
    /// <summary>Brings the search box into view; this screen's list keeps it above the rows.</summary>
    internal void MakeSearchReachable() => this.FindControl<TextBox>("ListSearch")?.BringIntoView();
}
