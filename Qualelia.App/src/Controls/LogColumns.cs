/*
 * The column layout of the activity log's rows and their heading: six columns (when, who, what,
 * the subject, where, the result), so a row's cells and the heading above them line up. The cells
 * say their column through Grid.Column.
 */
using Avalonia;
using Avalonia.Controls;

namespace Qualelia.App.Controls;

/// <summary>The six columns of one activity-log row.</summary>
internal sealed class LogColumns : Grid
{
    public LogColumns()
    {
        ColumnDefinitions = new ColumnDefinitions("72,1.1*,0.9*,1.4*,1*,1.3*");
        ColumnSpacing = 12;
        Margin = new Thickness(16, 8);
        MinHeight = 24;
    }
}
