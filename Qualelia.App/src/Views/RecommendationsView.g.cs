using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Qualelia.App.Controls;
using Qualelia.App.Resources;

namespace Qualelia.App.Views
{
    internal sealed partial class RecommendationsView : UserControl
    {
        private partial class RowTemplates
        {
            public static object BuildPasswordRow(IServiceProvider serviceProvider)
            {
                var nameScope = new NameScope();

                var row = new FieldRow();
                NameScope.SetNameScope(row, nameScope);
                row.Classes.Add("wide");

                var grid = new Grid();
                row.Content = grid;
                grid.Classes.Add("opens-item");
                grid.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                };
                grid.ColumnSpacing = 12;
                grid.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
                grid.Bind(AutomationProperties.NameProperty, new Binding("Description"));

                var monogram = new Monogram();
                grid.Children.Add(monogram);
                monogram.Bind(Monogram.TitleProperty, new Binding("Entry"));
                monogram.Bind(Monogram.IdProperty, new Binding("Hue"));
                monogram.Bind(Monogram.MarkProperty, new Binding("Mark"));
                monogram.Size = 30;
                monogram.VerticalAlignment = VerticalAlignment.Center;

                var details = new StackPanel();
                grid.Children.Add(details);
                Grid.SetColumn(details, 1);
                details.Spacing = 2;
                details.VerticalAlignment = VerticalAlignment.Center;
                details.Bind(ToolTip.TipProperty, new Binding("EntryPath"));

                var header = new StackPanel();
                details.Children.Add(header);
                header.Orientation = Orientation.Horizontal;
                header.Spacing = 8;

                var passwordItem = new TextBlock();
                header.Children.Add(passwordItem);
                passwordItem.Name = "PasswordItem";
                nameScope.Register("PasswordItem", passwordItem);
                passwordItem.Classes.Add("row-title");
                passwordItem.TextTrimming = TextTrimming.CharacterEllipsis;
                passwordItem.Bind(TextBlock.TextProperty, new Binding("Entry"));
                passwordItem.VerticalAlignment = VerticalAlignment.Center;

                var dismissedChip = new Border();
                header.Children.Add(dismissedChip);
                dismissedChip.Classes.Add("chip");
                dismissedChip.Classes.Add("outline");
                dismissedChip.Classes.Add("state");
                dismissedChip.VerticalAlignment = VerticalAlignment.Center;
                dismissedChip.Bind(Visual.IsVisibleProperty, new Binding("IsDismissed"));
                dismissedChip.Child = new TextBlock { Text = Strings.Dismissed };

                var caption = new TextBlock();
                details.Children.Add(caption);
                caption.Classes.Add("caption");
                caption.TextWrapping = TextWrapping.Wrap;
                caption.Bind(TextBlock.TextProperty, new Binding("Detail"));
                caption.Bind(Visual.IsVisibleProperty, new Binding("HasDetail"));

                var actions = new StackPanel();
                grid.Children.Add(actions);
                Grid.SetColumn(actions, 2);
                actions.Orientation = Orientation.Horizontal;
                actions.Spacing = 8;
                actions.VerticalAlignment = VerticalAlignment.Center;

                var changePasswordButton = new Button();
                actions.Children.Add(changePasswordButton);
                changePasswordButton.Classes.Add("sm");
                changePasswordButton.Content = Strings.ChangePasswordLabel;
                changePasswordButton.Bind(AutomationProperties.NameProperty, new Binding("ChangePasswordName"));
                changePasswordButton.Bind(Visual.IsVisibleProperty, new Binding("OffersChangePassword"));
                changePasswordButton.Bind(Button.CommandProperty, new Binding("ChangePasswordCommand"));

                var dismissButton = new Button();
                actions.Children.Add(dismissButton);
                dismissButton.Classes.Add("sm");
                dismissButton.Classes.Add("ghost");
                dismissButton.Classes.Add("on-point");
                dismissButton.Content = Strings.Dismiss;
                dismissButton.Bind(AutomationProperties.NameProperty, new Binding("Entry") { StringFormat = Strings.DismissValue });
                dismissButton.Bind(Visual.IsVisibleProperty, new Binding("NeedsReview"));
                dismissButton.Bind(Button.CommandProperty, new Binding("DismissCommand"));

                var reviewAgainButton = new Button();
                actions.Children.Add(reviewAgainButton);
                reviewAgainButton.Classes.Add("sm");
                reviewAgainButton.Classes.Add("ghost");
                reviewAgainButton.Content = Strings.ReviewAgain;
                reviewAgainButton.Bind(AutomationProperties.NameProperty, new Binding("Entry") { StringFormat = Strings.ReviewValueAgain });
                reviewAgainButton.Bind(Visual.IsVisibleProperty, new Binding("IsDismissed"));
                reviewAgainButton.Bind(Button.CommandProperty, new Binding("ReviewAgainCommand"));

                var chevron = new KpIcon();
                grid.Children.Add(chevron);
                Grid.SetColumn(chevron, 3);
                chevron.Icon = "chevron-right";
                chevron.Size = 14;
                chevron.VerticalAlignment = VerticalAlignment.Center;
                chevron.Bind(KpIcon.ForegroundProperty, chevron.GetResourceObservable("KpTextMuted"));

                return row;
            }
        }
    }
}
