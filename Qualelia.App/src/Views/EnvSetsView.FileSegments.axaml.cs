/*
 * Builds the env-sets screen's visual pieces in code: a wrapping caption bound to its data context
 * with certain file names passed to MachineRuns, a horizontal items panel, and a per-file item
 * template. Each template item puts a selectable segment and an inline rename row as siblings in
 * one Panel, and their IsVisible bindings are negations of each other, so only one shows at a
 * time. The rename box reads its text and commands from the enclosing ItemsControl's DataContext,
 * not from the file item itself.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Qualelia.App.Controls;
using Qualelia.App.Resources;
#nullable disable
namespace Qualelia.App.Views;
internal sealed partial class EnvSetsView : UserControl
{
    private partial class PageTemplates
    {
        public static object BuildCaption(IServiceProvider serviceProvider)
        {
            var caption = new TextBlock();
            caption.Classes.Add("caption");
            // A Binding with no path binds to the whole data context, so the caption shows
            // whatever value it is templated for.
            caption.Bind(TextBlock.TextProperty, new Binding());
            caption.TextWrapping = TextWrapping.Wrap;
            caption.Margin = new Thickness(0, 0, 0, 4);
            MachineRuns.SetInText(caption, true);
            // The words are one pipe-separated string, used together with the InText flag set just
            // above.
            MachineRuns.SetWords(caption, ".env|.env.qualelia|.gitignore");
            return caption;
        }

        public static object BuildFilesPanel(IServiceProvider serviceProvider)
        {
            var panel = new StackPanel();
            // Template priority means any local value set on this panel later takes precedence
            // over this orientation.
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            return panel;
        }

        public static object BuildFileSegment(IServiceProvider serviceProvider)
        {
            // Prefixes the path with "DataContext." and resolves it from the nearest ItemsControl
            // ancestor; FallbackValue is used whenever that ancestor or path cannot be resolved.
            static Binding ProjectBinding(string path, object fallbackValue) => new Binding("DataContext." + path)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) },
                FallbackValue = fallbackValue
            };

            var root = new Panel();

            var segment = new ChoiceSegment();
            root.Children.Add(segment);
            segment.Classes.Add("segment");
            // OneWay keeps a click on the toggle from writing IsChecked back into IsSelected; the
            // click runs LoadEnvFileCommand instead.
            segment.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.OneWay });
            segment.Bind(Button.CommandProperty, new Binding("LoadEnvFileCommand"));
            // A double tap runs a different command from the single-click Command above.
            segment.Bind(DoubleTapCommand.CommandProperty, new Binding("ToggleSplitCommand"));
            // The rename row below binds IsVisible to IsSplit itself, so the segment and the
            // rename row never show together.
            segment.Bind(Visual.IsVisibleProperty, new Binding("!IsSplit"));
            segment.Bind(ToolTip.TipProperty, new Binding("FilePath"));
            segment.Bind(AutomationProperties.NameProperty, new Binding("AccessibleName"));

            var segmentContent = new StackPanel();
            segment.Content = segmentContent;
            segmentContent.Orientation = Orientation.Horizontal;
            segmentContent.Spacing = 6;

            var fileNameText = new TextBlock();
            segmentContent.Children.Add(fileNameText);
            fileNameText.Bind(TextBlock.TextProperty, new Binding("FileName"));
            fileNameText.VerticalAlignment = VerticalAlignment.Center;

            var collapsedBadge = new TextBlock();
            segmentContent.Children.Add(collapsedBadge);
            collapsedBadge.Classes.Add("size-11");
            collapsedBadge.Classes.Add("flagged");
            collapsedBadge.Bind(TextBlock.TextProperty, new Binding("CollapsedCountText"));
            collapsedBadge.VerticalAlignment = VerticalAlignment.Center;
            collapsedBadge.Bind(Visual.IsVisibleProperty, new Binding("ShowCollapsedBadge"));

            var renamePanel = new StackPanel();
            root.Children.Add(renamePanel);
            renamePanel.Orientation = Orientation.Horizontal;
            renamePanel.Spacing = 8;
            renamePanel.Margin = new Thickness(0, 0, 8, 0);
            renamePanel.Bind(Visual.IsVisibleProperty, new Binding("IsSplit"));

            var stageLabel = new TextBlock();
            renamePanel.Children.Add(stageLabel);
            stageLabel.Classes.Add("label");
            stageLabel.Text = Strings.StageName;
            stageLabel.VerticalAlignment = VerticalAlignment.Center;

            var renameBox = new TextBox();
            renamePanel.Children.Add(renameBox);
            renameBox.Name = "StageRenameBox";
            // If the service provider offers no name scope, the box still gets its Name but is not
            // registered anywhere.
            var nameScope = serviceProvider?.GetService(typeof(INameScope)) as INameScope;
            nameScope?.Register("StageRenameBox", renameBox);
            renameBox.Classes.Add("mono");
            renameBox.MinWidth = 96;
            renameBox.VerticalAlignment = VerticalAlignment.Center;
            renameBox.Bind(TextBox.TextProperty, ProjectBinding("NameEditorText", null));
            // The fallback of "0" applies until the ItemsControl ancestor's DataContext is
            // reachable.
            renameBox.Bind(FocusOn.RequestsProperty, ProjectBinding("RenameFocusRequests", "0"));
            // Keyboard confirm and cancel in the box run the project-level commands, not commands
            // on the file item.
            renameBox.Bind(FormKeys.ConfirmProperty, ProjectBinding("CommitRenameCommand", null));
            renameBox.Bind(FormKeys.CancelProperty, ProjectBinding("CancelRenameCommand", null));
            AutomationProperties.SetName(renameBox, Strings.StageName);

            return root;
        }
    }
}
