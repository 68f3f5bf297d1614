/*
 * Builds two control trees on demand, each through a static factory that returns a fresh object
 * for every call. BuildRemoveCard makes a padded card whose grid places the wrapped Env text in a
 * star-sized column and puts a horizontal Cancel/Remove button pair in an auto-sized column. Every
 * binding resolves against the card's inherited data context, so that object must expose Env,
 * DeselectCommand and RemoveCommand. BuildSpacedStack returns an empty vertical stack spaced 16
 * apart.
 */
#pragma warning disable CS1591, CS0169, CS0414, CS0649
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Qualelia.App.Controls;
using Qualelia.App.Resources;
namespace Qualelia.App.Views;
internal sealed partial class EnvSetsView : UserControl
{
    private partial class PageTemplates
    {
        public static object BuildRemoveCard(IServiceProvider serviceProvider)
        {
            var root = new Border();
            root.Classes.Add("card");
            root.Padding = new Thickness(16.0, 16.0, 16.0, 16.0);
            ShowInView.SetOnShow(root, true);
            // Uses the same DeselectCommand as the Cancel button, so both paths reach one command.
            root.Bind(FormKeys.CancelProperty, new Binding("DeselectCommand"));

            var grid = new Grid();
            root.Child = grid;
            grid.ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto))
            };
            grid.ColumnSpacing = 8.0;

            var text = new TextBlock();
            // No column is set, so this stays in column 0, which takes the width the buttons leave
            // and lets long text wrap.
            grid.Children.Add(text);
            text.Classes.Add("size-13");
            text.Bind(TextBlock.TextProperty, new Binding("Env"));
            text.TextWrapping = TextWrapping.Wrap;
            text.VerticalAlignment = VerticalAlignment.Center;
            // Uses the same Env path as the visible text, so what is announced always matches what
            // is shown.
            text.Bind(Announcer.SaysProperty, new Binding("Env"));

            var buttons = new StackPanel();
            grid.Children.Add(buttons);
            // The auto-sized column takes exactly the buttons' width plus the 8 spacing.
            Grid.SetColumn(buttons, 1);
            buttons.Orientation = Orientation.Horizontal;
            buttons.Spacing = 8.0;
            buttons.VerticalAlignment = VerticalAlignment.Center;

            var cancelButton = new Button();
            buttons.Children.Add(cancelButton);
            cancelButton.Classes.Add("sm");
            cancelButton.Classes.Add("ghost");
            cancelButton.Content = Strings.Cancel;
            cancelButton.Bind(Button.CommandProperty, new Binding("DeselectCommand"));

            var removeButton = new Button();
            buttons.Children.Add(removeButton);
            removeButton.Classes.Add("danger");
            removeButton.Classes.Add("sm");
            removeButton.Content = Strings.Remove;
            removeButton.Bind(Button.CommandProperty, new Binding("RemoveCommand"));

            return root;
        }
        public static object BuildSpacedStack(IServiceProvider serviceProvider)
        {
            var root = new StackPanel();
            // Template priority lets a value set directly on the panel override this spacing.
            root.SetValue(StackPanel.SpacingProperty, 16.0, BindingPriority.Template);
            return root;
        }
    }
}
