/*
 * Builds in code the template for one log entry. The entry is a vertical stack of three parts: a
 * day header shown only where the bound entry asks for one, the row itself, and a details block
 * that appears only while the enclosing ListBoxItem is selected. Every text, flag and style class
 * comes from a binding on the data context, so one control tree serves any entry. Theme colors and
 * fonts are bound through WithResource rather than read once. Three elements are registered by
 * name in the caller's scope so they can be looked up by those names.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Qualelia.App.Controls;
using Qualelia.App.Resources;

namespace Qualelia.App.Views;

/// <summary>
/// The activity log. Every request is one row: when it ran, the agent that asked, what it did,
/// the subject it reached for, where, and how it ended. A header marks the start of each day,
/// and the selected row unfolds its details underneath.
/// </summary>
internal sealed partial class LogView : UserControl
{
    /// <summary>
    /// One entry of the log: the day header (where a new day begins), the row itself, and the
    /// details shown while the row is selected.
    /// </summary>
    private static Control MakeRow(INameScope scope)
    {
        var dayLabel = new TextBlock
        {
            Classes = { "size-13" },
            FontWeight = FontWeight.Medium,
            [!TextBlock.TextProperty] = new Binding("DayHeader")
        };
        WithResource(dayLabel, TextBlock.ForegroundProperty, "KpTextMuted");

        // The header's top border marks where one day ends and the next begins. Its visibility
        // follows ShowDayHeader, so entries after the first of a day draw no header.
        var header = new Border
        {
            Padding = new Thickness(16, 6, 16, 6),
            BorderThickness = new Thickness(0, 1, 0, 0),
            [!Visual.IsVisibleProperty] = new Binding("ShowDayHeader"),
            Child = dayLabel
        };
        WithResource(header, Border.BorderBrushProperty, "KpBorderSubtle");
        WithResource(header, Border.BackgroundProperty, "KpBgPanel");

        // When it ran; the full timestamp on hover.
        var time = new TextBlock
        {
            Classes = { "size-12" },
            VerticalAlignment = VerticalAlignment.Center,
            [!TextBlock.TextProperty] = new Binding("Time"),
            [!ToolTip.TipProperty] = new Binding("Timestamp")
        };
        WithResource(time, TextBlock.FontFamilyProperty, "KpMono");
        WithResource(time, TextBlock.ForegroundProperty, "KpTextMuted");
        // The row's cells take column indices 0 to 5 inside LogColumns. The subject and its
        // placeholder share index 3.
        Grid.SetColumn(time, 0);

        // The agent that asked.
        var caller = new TextBlock
        {
            Classes = { "size-13" },
            FontWeight = FontWeight.Medium,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
            [!TextBlock.TextProperty] = new Binding("Caller"),
            [!ToolTip.TipProperty] = new Binding("Caller")
        };
        WithResource(caller, TextBlock.ForegroundProperty, "KpTextPrimary");
        Grid.SetColumn(caller, 1);

        var action = new TextBlock
        {
            Classes = { "size-13" },
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
            [!TextBlock.TextProperty] = new Binding("Action")
        };
        WithResource(action, TextBlock.ForegroundProperty, "KpTextSecondary");
        Grid.SetColumn(action, 2);

        // The subject, in monospace; a placeholder takes its place, muted, where there is none.
        var subject = new TextBlock
        {
            Classes = { "size-12", "secrets" },
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
            [!TextBlock.TextProperty] = new Binding("Subject"),
            [!Visual.IsVisibleProperty] = new Binding("!SubjectIsPlaceholder")
        };
        WithResource(subject, TextBlock.FontFamilyProperty, "KpMono");
        WithResource(subject, TextBlock.ForegroundProperty, "KpTextPrimary");
        Grid.SetColumn(subject, 3);

        // This uses the same Subject text as the monospace block above, but with muted styling.
        // Its visibility binding is the exact negation of the subject's, so exactly one of the two
        // shows in column 3.
        var subjectPlaceholder = new TextBlock
        {
            Classes = { "size-13", "muted" },
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
            [!TextBlock.TextProperty] = new Binding("Subject"),
            [!Visual.IsVisibleProperty] = new Binding("SubjectIsPlaceholder")
        };
        Grid.SetColumn(subjectPlaceholder, 3);

        // The tooltip binds to WhereTip rather than Where, so hovering can show text that differs
        // from the trimmed cell.
        var where = new TextBlock
        {
            Classes = { "size-13", "where" },
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
            [!TextBlock.TextProperty] = new Binding("Where"),
            [!ToolTip.TipProperty] = new Binding("WhereTip")
        };
        WithResource(where, TextBlock.ForegroundProperty, "KpTextSecondary");
        Grid.SetColumn(where, 4);

        // The result: a status dot (or the edited mark in its place), the outcome, and badges.
        var dot = new Border
        {
            Classes = { "dot" },
            Margin = new Thickness(0, 0, 6, 0),
            [!Visual.IsVisibleProperty] = new Binding("!Edited")
        };
        // Each class is on only while its flag is true. Because the dot hides for edited entries
        // and sits in an Auto column, column 0 collapses to zero width. The edited mark in column
        // 1 then sits where the dot would be.
        dot.BindClass("ok", new Binding("Ok"), null);
        dot.BindClass("danger", new Binding("Danger"), null);
        dot.BindClass("info", new Binding("Info"), null);
        Grid.SetColumn(dot, 0);

        var editedIcon = new KpIcon { Icon = "alert-triangle", Size = 14 };
        WithResource(editedIcon, KpIcon.ForegroundProperty, "KpDanger");

        // The fully transparent background makes the whole panel hit-testable, including the gap
        // between icon and label. This lets the Note tooltip open anywhere over it. The two badges
        // below use the same brush for the same reason.
        var edited = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            Margin = new Thickness(0, 0, 6, 0),
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            [!Visual.IsVisibleProperty] = new Binding("Edited"),
            [!ToolTip.TipProperty] = new Binding("Note"),
            Children =
            {
                editedIcon,
                new TextBlock
                {
                    Text = Strings.Edited,
                    Classes = { "size-13", "danger" },
                    FontWeight = FontWeight.Medium,
                    VerticalAlignment = VerticalAlignment.Center
                }
            }
        };
        Grid.SetColumn(edited, 1);

        // The -12 right margin lets long result text run into the badges' 16-pixel left margin.
        // That leaves a 4-pixel gap before the first badge instead of 16.
        var result = new TextBlock
        {
            Margin = new Thickness(0, 0, -12, 0),
            FontWeight = FontWeight.Medium,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
            Classes = { "size-13" },
            [!TextBlock.TextProperty] = new Binding("Result")
        };
        // These are the same three flags as the dot's, so the outcome text and dot share one
        // color. The extra muted class applies only to the text.
        result.BindClass("ok", new Binding("Ok"), null);
        result.BindClass("danger", new Binding("Danger"), null);
        result.BindClass("info", new Binding("Info"), null);
        result.BindClass("muted", new Binding("Muted"), null);
        Grid.SetColumn(result, 2);

        var earlierApprovalIcon = new KpIcon { Icon = "alert-triangle", Size = 14 };
        WithResource(earlierApprovalIcon, KpIcon.ForegroundProperty, "KpTextSecondary");

        // This badge shows for entries served from an earlier approval, not for unread ones. Its
        // registered name stays "UnreadReason" in the scope, so lookups must use that string.
        var earlierApproval = new Border
        {
            Name = "UnreadReason",
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            [!Visual.IsVisibleProperty] = new Binding("ServedFromEarlierApproval"),
            Child = earlierApprovalIcon
        };
        scope.Register("UnreadReason", earlierApproval);
        // The tooltip and the accessible name use the same string, so a screen reader announces
        // what a pointer hover shows. The badge below follows the same pattern.
        ToolTip.SetTip(earlierApproval, Strings.ServedFromAnEarlierApprovalUnderAXde6ddd);
        AutomationProperties.SetName(earlierApproval, Strings.ServedFromAnEarlierApprovalUnderAXde6ddd);

        var uncheckedIcon = new KpIcon { Icon = "info", Size = 14 };
        WithResource(uncheckedIcon, KpIcon.ForegroundProperty, "KpTextMuted");

        var uncheckedRecord = new Border
        {
            Name = "UncheckedRecord",
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            [!Visual.IsVisibleProperty] = new Binding("CannotVouch"),
            Child = uncheckedIcon
        };
        scope.Register("UncheckedRecord", uncheckedRecord);
        ToolTip.SetTip(uncheckedRecord, Strings.QualeliaCantVouchForThisRecord);
        AutomationProperties.SetName(uncheckedRecord, Strings.QualeliaCantVouchForThisRecord);

        var badges = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            Margin = new Thickness(16, 0, 0, 0),
            Children = { earlierApproval, uncheckedRecord }
        };
        Grid.SetColumn(badges, 3);

        // The outcome column has four parts: dot or edited mark in two Auto columns, the result
        // text filling the star column, and the badges held at the right in the last Auto column.
        // When the outcome column narrows, only the result text shrinks and trims.
        var outcome = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto"),
            VerticalAlignment = VerticalAlignment.Center,
            Children = { dot, edited, result, badges }
        };
        Grid.SetColumn(outcome, 5);

        // The row's tooltip shows the entry's Purpose. Assistive tools read AccessibleName instead
        // of the separate cell texts.
        var row = new Border
        {
            Classes = { "table-row" },
            [!ToolTip.TipProperty] = new Binding("Purpose"),
            [!AutomationProperties.NameProperty] = new Binding("AccessibleName"),
            Child = new LogColumns
            {
                Children = { time, caller, action, subject, subjectPlaceholder, where, outcome }
            }
        };

        // The details under a selected row: the purpose, the subject in full, the full timestamp.
        var purpose = new TextBlock
        {
            Classes = { "caption" },
            TextWrapping = TextWrapping.Wrap,
            [!TextBlock.TextProperty] = new Binding("Purpose"),
            [!Visual.IsVisibleProperty] = new Binding("Purpose") { Converter = StringConverters.IsNotNullOrEmpty }
        };
        MachineRuns.SetInText(purpose, true);
        WithResource(purpose, TextBlock.ForegroundProperty, "KpTextSecondary");

        // This shows FullSubject, while the row cell above shows Subject trimmed to one line. Its
        // visibility depends on ShowFullSubject, not on whether the text is empty.
        var subjectInFull = new TextBlock
        {
            Name = "SubjectInFull",
            Classes = { "size-12" },
            TextWrapping = TextWrapping.Wrap,
            [!TextBlock.TextProperty] = new Binding("FullSubject"),
            [!Visual.IsVisibleProperty] = new Binding("ShowFullSubject")
        };
        scope.Register("SubjectInFull", subjectInFull);
        WithResource(subjectInFull, TextBlock.FontFamilyProperty, "KpMono");
        WithResource(subjectInFull, TextBlock.ForegroundProperty, "KpTextSecondary");

        var timestamp = new TextBlock
        {
            Classes = { "size-12" },
            [!TextBlock.TextProperty] = new Binding("Timestamp")
        };
        WithResource(timestamp, TextBlock.FontFamilyProperty, "KpMono");
        WithResource(timestamp, TextBlock.ForegroundProperty, "KpTextMuted");

        // The IsSelected binding walks up the visual tree to the nearest ListBoxItem. Selecting a
        // row in the list therefore unfolds its details with no code in this class.
        var details = new Border
        {
            Padding = new Thickness(16, 0, 16, 12),
            [!Visual.IsVisibleProperty] = new Binding("IsSelected")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ListBoxItem)
                }
            },
            Child = new StackPanel
            {
                Spacing = 4,
                Children = { purpose, subjectInFull, timestamp }
            }
        };

        // The order matters: header above the row, row above its details. Putting the day header
        // after the row would push it below the entry it labels.
        return new StackPanel
        {
            Children =
            {
                header,
                new Panel { Children = { row } },
                details
            }
        };
    }

    /// <summary>
    /// The property is bound to the resource's observable rather than set from a single lookup. The
    /// value therefore follows later changes to the resource under that key, such as a theme
    /// switch, once the control can resolve it from its tree. The control is returned for chaining,
    /// although every call in this class ignores it.
    /// </summary>
    private static T WithResource<T>(T control, AvaloniaProperty property, string key)
        where T : Control
    {
        control.Bind(property, control.GetResourceObservable(key));
        return control;
    }
}
