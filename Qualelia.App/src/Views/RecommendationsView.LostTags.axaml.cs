/*
 * Builds, in code, the control for one lost or suggested tag row and converts a "new since" day
 * into its overline label. Every child is bound by property name to the row's data context (Value,
 * Description, IsDismissed, IsPending, IsRestoreFormOpen, RestoreValues and the restore, dismiss
 * and review commands), so the row's appearance follows that object's state. Visibility splits the
 * actions: Restore and Dismiss show while IsPending, the Dismissed chip and Review again show
 * while IsDismissed, and the inline form shows while IsRestoreFormOpen. The converter is a
 * stateless one-way formatter shared through a single instance.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using Qualelia.App.Controls;
using Qualelia.App.Resources;

namespace Qualelia.App.Views;

/// <summary>
/// Codebehind for the Recommended Tags settings pane. The bundled feed is static XML
/// baked into the app, so there is no background service or refresh loop: each card
/// is a one-click "Add" plus an optional Dismiss, and Dismisses roll up into a
/// collapsible disclosure inside the same scroll. Logic lives in
/// <see cref="Qualelia.App.ViewModels.RecommendationsViewModel"/>.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Avalonia window/XAML codebehind; runtime behavior is exercised by integration tests against a launched process.")]
internal sealed partial class RecommendationsView : UserControl
{
    /// <summary>
    /// Builds one lost-tag row: the tag and its description on the left, the
    /// Restore / Dismiss / Review again actions on the right, and an inline form
    /// listing the values to add back while a restore is being confirmed.
    /// </summary>
    private static FieldRow BuildLostTagRow()
    {
        // Each row gets its own name scope, attached to the row just before it is returned. This
        // lets "LostTag" be registered once per row without colliding with the same name in
        // sibling rows built by this method.
        var names = new NameScope();

        var lostTag = new TextBlock
        {
            Name = "LostTag",
            VerticalAlignment = VerticalAlignment.Center,
        };
        names.Register("LostTag", lostTag);
        lostTag.Classes.Add("mono");
        lostTag.Classes.Add("size-13");
        lostTag.Bind(TextBlock.TextProperty, new Binding("Value"));
        // A resource observable rather than a one-time lookup, so the foreground updates whenever
        // the resolved "KpTextPrimary" resource changes.
        lostTag.Bind(TextBlock.ForegroundProperty, lostTag.GetResourceObservable("KpTextPrimary"));

        var dismissedChip = new Border
        {
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock { Text = Strings.Dismissed },
        };
        dismissedChip.Classes.Add("chip");
        dismissedChip.Classes.Add("outline");
        dismissedChip.Classes.Add("state");
        // The chip is shown only while the bound item reports IsDismissed, marking the row's state
        // next to the tag.
        dismissedChip.Bind(Visual.IsVisibleProperty, new Binding("IsDismissed"));

        var titleLine = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
        };
        titleLine.Children.Add(lostTag);
        titleLine.Children.Add(dismissedChip);

        var description = new TextBlock { TextWrapping = TextWrapping.Wrap };
        description.Classes.Add("caption");
        description.Bind(TextBlock.TextProperty, new Binding("Description"));

        var info = new StackPanel
        {
            Spacing = 2,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(info, 0);
        // The tooltip sits on the info panel, so it covers both the title line and the
        // description.
        info.Bind(ToolTip.TipProperty, new Binding("ToolTip"));
        info.Children.Add(titleLine);
        info.Children.Add(description);

        var restore = new Button { Content = Strings.RestoreTag };
        restore.Classes.Add("sm");
        // Passes Value through the Strings.RestoreValue format, so each Restore button exposes a
        // per-tag accessible name instead of the shared visible label.
        restore.Bind(AutomationProperties.NameProperty, new Binding("Value") { StringFormat = Strings.RestoreValue });
        // Restore and Dismiss share the IsPending binding, and Review again uses IsDismissed;
        // which buttons appear together depends entirely on how those two flags are set.
        restore.Bind(Visual.IsVisibleProperty, new Binding("IsPending"));
        restore.Bind(Button.CommandProperty, new Binding("RestoreCommand"));

        var dismiss = new Button { Content = Strings.Dismiss };
        dismiss.Classes.Add("sm");
        dismiss.Classes.Add("ghost");
        dismiss.Classes.Add("on-point");
        dismiss.Bind(AutomationProperties.NameProperty, new Binding("Value") { StringFormat = Strings.DismissValue });
        dismiss.Bind(Visual.IsVisibleProperty, new Binding("IsPending"));
        dismiss.Bind(Button.CommandProperty, new Binding("DismissCommand"));

        var reviewAgain = new Button { Content = Strings.ReviewAgain };
        reviewAgain.Classes.Add("sm");
        reviewAgain.Classes.Add("ghost");
        reviewAgain.Bind(AutomationProperties.NameProperty, new Binding("Value") { StringFormat = Strings.ReviewValueAgain });
        reviewAgain.Bind(Visual.IsVisibleProperty, new Binding("IsDismissed"));
        reviewAgain.Bind(Button.CommandProperty, new Binding("ReviewAgainCommand"));

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(actions, 1);
        actions.Children.Add(restore);
        actions.Children.Add(dismiss);
        actions.Children.Add(reviewAgain);

        // The star column takes the width left after the auto-sized action column, which lets the
        // description wrap. The transparent background, unlike a null brush, makes the empty parts
        // of the grid hit-testable.
        var item = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Auto),
            },
            ColumnSpacing = 12,
            Background = new ImmutableSolidColorBrush(Colors.Transparent),
        };
        item.Classes.Add("opens-item");
        // Gives the whole row one accessible name from AccessibleName, separate from the
        // per-button names.
        item.Bind(AutomationProperties.NameProperty, new Binding("AccessibleName"));
        item.Children.Add(info);
        item.Children.Add(actions);

        // The template factory ignores both of its arguments; each item built by
        // BuildRestoreValueItem receives its value through the data context the ItemsControl
        // assigns to each entry.
        var values = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<string>((_, _) => BuildRestoreValueItem()),
        };
        values.Bind(ItemsControl.ItemsSourceProperty, new Binding("RestoreValues"));

        var cancel = new Button { Content = Strings.Cancel };
        cancel.Classes.Add("sm");
        cancel.Classes.Add("ghost");
        cancel.Bind(Button.CommandProperty, new Binding("CancelRestoreCommand"));

        // Add confirms through ConfirmRestoreCommand, and Cancel is bound to CancelRestoreCommand;
        // the form's key bindings below reuse the same two commands.
        var add = new Button { Content = Strings.AddTag };
        add.Classes.Add("sm");
        add.Classes.Add("primary");
        add.Bind(Button.CommandProperty, new Binding("ConfirmRestoreCommand"));

        var formButtons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
        };
        formButtons.Children.Add(cancel);
        formButtons.Children.Add(add);

        var formContent = new StackPanel { Spacing = 8 };
        formContent.Children.Add(values);
        formContent.Children.Add(formButtons);

        var form = new Border { Child = formContent };
        form.Classes.Add("form");
        form.Bind(Visual.IsVisibleProperty, new Binding("IsRestoreFormOpen"));
        ShowInView.SetOnShow(form, true);
        // Binds the form's confirm and cancel hooks to the same commands as the Add and Cancel
        // buttons, so both routes run identical logic.
        form.Bind(FormKeys.ConfirmProperty, new Binding("ConfirmRestoreCommand"));
        form.Bind(FormKeys.CancelProperty, new Binding("CancelRestoreCommand"));

        // The item comes first, so the open form appears directly beneath the row it belongs to.
        var content = new StackPanel { Spacing = 8 };
        content.Children.Add(item);
        content.Children.Add(form);

        var row = new FieldRow { Content = content };
        row.Classes.Add("wide");
        NameScope.SetNameScope(row, names);
        return row;
    }

    /// <summary>
    /// The MM/DD/YYYY overline label for an item's "new since" date, or null when
    /// the item carries no parseable date (the label collapses). The format is
    /// deliberately English while the surrounding chrome stays localized:
    /// the overline reads <c>NEW 06/14/2026</c> in every UI language.
    /// </summary>
    private sealed class NewSinceDateConverter : IValueConverter
    {
        /// <summary>
        /// One shared instance is enough because the converter holds no state.
        /// </summary>
        public static NewSinceDateConverter Instance { get; } = new();

        /// <summary>
        /// Only a DateOnly yields a label; null or any other type returns null. Both the format
        /// call and the date use the invariant culture, so the "/" separator and digit order never
        /// follow the culture argument, which is ignored. Month and day are zero-padded to two
        /// digits and the year is four digits.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            value is DateOnly day
                ? string.Format(CultureInfo.InvariantCulture, Strings.NewSincePrefixFormat, day.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture))
                : null;

        /// <summary>
        /// The converter is one-way; a two-way binding through it would throw here.
        /// </summary>
        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
