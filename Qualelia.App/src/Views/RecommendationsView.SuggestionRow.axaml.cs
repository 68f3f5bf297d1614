/*
 * Builds one suggestion row: a FieldRow holding a four-column grid with the badge, a stacked title
 * and caption, the action buttons and a chevron. Each value that depends on the item comes from a
 * compiled binding that CompiledPath makes from a property info supplied by
 * CompiledAvaloniaXaml.XamlIlHelpers. The row shows only its fixed text and icon until a data
 * context supplies those properties. BuildSuggestionRow returns the finished row, and no state is
 * kept between calls.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Qualelia.App.Controls;
using Qualelia.App.Resources;

namespace Qualelia.App.Views;

internal sealed partial class RecommendationsView : UserControl
{
    private partial class RowTemplates
    {
        public static object BuildSuggestionRow(IServiceProvider serviceProvider)
        {
            var row = new FieldRow();
            // Each row gets its own name scope. "ReminderItem" and "OpenReminderPage" are
            // registered in it, so repeated rows in the list do not collide on those names.
            var nameScope = new NameScope();
            NameScope.SetNameScope(row, nameScope);
            row.Classes.Add("wide");

            var grid = new Grid();
            row.Content = grid;
            grid.Classes.Add("opens-item");
            // Columns are Auto, Star, Auto, Auto. The text column takes whatever width the badge,
            // buttons and chevron leave, which is what lets the title trimming below take effect
            // on narrow rows.
            grid.ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
            };
            grid.ColumnSpacing = 12;
            // The alpha byte is zero, so this brush is fully transparent. A non-null background
            // still makes the grid's empty areas hit-testable, which a null background would not.
            grid.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
            grid.Bind(AutomationProperties.NameProperty, CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nrm()));

            // The badge sets no column, so it sits in column 0.
            var monogram = new Monogram();
            grid.Children.Add(monogram);
            // The badge title uses the same property info (nro) as the title text and the two
            // button automation names, so all of them follow one value.
            monogram.Bind(Monogram.TitleProperty, CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nro()));
            monogram.Bind(Monogram.IdProperty, CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nrq()));
            monogram.Bind(Monogram.MarkProperty, CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nrs()));
            monogram.Size = 30;
            monogram.VerticalAlignment = VerticalAlignment.Center;

            var textColumn = new StackPanel();
            grid.Children.Add(textColumn);
            Grid.SetColumn(textColumn, 1);
            textColumn.Spacing = 2;
            textColumn.VerticalAlignment = VerticalAlignment.Center;
            // The tooltip is set on the whole text column, so hovering the title or the caption
            // shows it.
            textColumn.Bind(ToolTip.TipProperty, CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nru()));

            var titleLine = new StackPanel();
            textColumn.Children.Add(titleLine);
            titleLine.Orientation = Orientation.Horizontal;
            titleLine.Spacing = 8;

            var title = new TextBlock();
            titleLine.Children.Add(title);
            title.Name = "ReminderItem";
            nameScope.Register("ReminderItem", title);
            title.Classes.Add("row-title");
            // The title is trimmed with an ellipsis when the Star column is too narrow for it.
            title.TextTrimming = TextTrimming.CharacterEllipsis;
            title.Bind(TextBlock.TextProperty, CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nro()));
            title.VerticalAlignment = VerticalAlignment.Center;

            var dismissedChip = new Border();
            titleLine.Children.Add(dismissedChip);
            dismissedChip.Classes.Add("chip");
            dismissedChip.Classes.Add("outline");
            dismissedChip.Classes.Add("state");
            dismissedChip.VerticalAlignment = VerticalAlignment.Center;
            // The chip shares nrw with the review-again button's visibility, so the two always
            // appear and hide together.
            dismissedChip.Bind(Visual.IsVisibleProperty, CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nrw()));
            dismissedChip.Child = new TextBlock { Text = Strings.Dismissed };

            var caption = new TextBlock();
            textColumn.Children.Add(caption);
            caption.Classes.Add("caption");
            caption.Bind(TextBlock.TextProperty, CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nry()));
            // The caption has its own visibility binding (nsa), separate from its text binding.
            caption.Bind(Visual.IsVisibleProperty, CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nsa()));

            var actions = new StackPanel();
            grid.Children.Add(actions);
            Grid.SetColumn(actions, 2);
            actions.Orientation = Orientation.Horizontal;
            actions.Spacing = 8;
            actions.VerticalAlignment = VerticalAlignment.Center;

            var openButton = new Button();
            actions.Children.Add(openButton);
            openButton.Name = "OpenReminderPage";
            nameScope.Register("OpenReminderPage", openButton);
            openButton.Classes.Add("sm");
            openButton.Classes.Add("ghost");
            // The open button's label, command, visibility, tooltip and automation name each come
            // from a separate binding.
            openButton.Bind(ContentControl.ContentProperty, CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nsc()));
            openButton.Bind(Button.CommandProperty, CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nse()));
            openButton.Bind(Visual.IsVisibleProperty, CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nsg()));
            openButton.Bind(ToolTip.TipProperty, CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nsi()));
            openButton.Bind(AutomationProperties.NameProperty, CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nsk()));

            var dismissButton = new Button();
            actions.Children.Add(dismissButton);
            dismissButton.Classes.Add("sm");
            dismissButton.Classes.Add("ghost");
            dismissButton.Classes.Add("on-point");
            // The visible label is a fixed string. Only the automation name below depends on the
            // item.
            dismissButton.Content = Strings.Dismiss;
            // CompiledPath returns a new extension on every call, so setting StringFormat here
            // changes only this binding. The value shown as the title is formatted into
            // Strings.DismissValue.
            var dismissName = CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nro());
            dismissName.StringFormat = Strings.DismissValue;
            dismissButton.Bind(AutomationProperties.NameProperty, dismissName);
            // This button's visibility uses nsm, not nrw, so it is not tied to the dismissed chip.
            dismissButton.Bind(Visual.IsVisibleProperty, CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nsm()));
            dismissButton.Bind(Button.CommandProperty, CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nso()));

            var reviewAgainButton = new Button();
            actions.Children.Add(reviewAgainButton);
            reviewAgainButton.Classes.Add("sm");
            reviewAgainButton.Classes.Add("ghost");
            reviewAgainButton.Content = Strings.ReviewAgain;
            var reviewAgainName = CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nro());
            // Same pattern as the dismiss name: the title value is formatted into
            // Strings.ReviewValueAgain.
            reviewAgainName.StringFormat = Strings.ReviewValueAgain;
            reviewAgainButton.Bind(AutomationProperties.NameProperty, reviewAgainName);
            reviewAgainButton.Bind(Visual.IsVisibleProperty, CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nrw()));
            reviewAgainButton.Bind(Button.CommandProperty, CompiledPath(CompiledAvaloniaXaml.XamlIlHelpers.nsq()));

            var chevron = new KpIcon();
            grid.Children.Add(chevron);
            Grid.SetColumn(chevron, 3);
            chevron.Icon = "chevron-right";
            chevron.Size = 14;
            chevron.VerticalAlignment = VerticalAlignment.Center;
            // A resource observable is used rather than a one-time lookup, so the chevron's colour
            // updates whenever the "KpTextMuted" resource in scope changes.
            chevron.Bind(KpIcon.ForegroundProperty, chevron.GetResourceObservable("KpTextMuted"));

            return row;
        }

        /// <summary>
        /// Builds a one-step path over the given property using an INotifyPropertyChanged accessor.
        /// The bound control therefore updates whenever the source raises PropertyChanged for that
        /// property.
        /// </summary>
        private static CompiledBindingExtension CompiledPath(IPropertyInfo property)
        {
            return new CompiledBindingExtension(new CompiledBindingPathBuilder()
                .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
        }
    }
}
