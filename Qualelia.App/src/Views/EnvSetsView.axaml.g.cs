namespace Qualelia.App.Views
{
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Data;
    using Avalonia.Layout;
    using Avalonia.Media;
    using Qualelia.App.Controls;
    using Qualelia.App.Resources;

    internal sealed partial class EnvSetsView : global::Avalonia.Controls.UserControl
    {
        private static Control BuildWarningRow()
        {
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                ColumnSpacing = 8
            };

            var icon = new KpIcon
            {
                Icon = "alert-triangle",
                Size = 14,
                VerticalAlignment = VerticalAlignment.Center
            };
            icon.Bind(KpIcon.ForegroundProperty, icon.GetResourceObservable("KpWarn"));
            grid.Children.Add(icon);

            var message = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(message, 1);
            message.Classes.Add("size-13");
            message.Bind(TextBlock.TextProperty, new Binding("Message"));
            grid.Children.Add(message);

            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(actions, 2);
            grid.Children.Add(actions);

            var actionButton = new Button();
            actionButton.Classes.Add("sm");
            actionButton.Bind(ContentControl.ContentProperty, new Binding("ActionLabel"));
            actionButton.Bind(Visual.IsVisibleProperty, new Binding("HasAction"));
            actionButton.Bind(Button.CommandProperty, new Binding("ActionCommand"));
            actions.Children.Add(actionButton);

            var openButton = new Button
            {
                Content = Strings.OpenItem
            };
            openButton.Classes.Add("sm");
            openButton.Classes.Add("ghost");
            openButton.Bind(Button.CommandProperty, new Binding("OpenCommand"));
            actions.Children.Add(openButton);

            return grid;
        }

        private static Control BuildMessageText()
        {
            var text = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap
            };
            text.Classes.Add("size-13");
            text.Bind(TextBlock.TextProperty, new Binding());
            return text;
        }
    }
}
