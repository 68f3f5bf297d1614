/*
 * Builds fresh display controls on demand: five factories each pass one property name to a shared
 * helper that makes a bound text block, and a sixth returns a new GroupedRows panel.
 */
namespace Qualelia.App.Views
{
    using Avalonia.Controls;
    using Avalonia.Data;
    using Qualelia.App.Controls;

    /// <summary>
    /// SettingsView
    /// </summary>
    internal sealed partial class SettingsView : Avalonia.Controls.UserControl
    {
        private static class SettingsTemplates
        {
            public static object BuildTitleText()
            {
                return CreateBoundText("Title");
            }

            public static object BuildNameText()
            {
                return CreateBoundText("Name");
            }

            public static object BuildDescriptionText()
            {
                return CreateBoundText("Description");
            }

            public static object BuildValueText()
            {
                return CreateBoundText("Value");
            }

            public static object BuildStatusText()
            {
                return CreateBoundText("Status");
            }

            public static object BuildRowsPanel()
            {
                return new GroupedRows();
            }

            /// <summary>
            /// Returns a new TextBlock on every call, so no two items share one control.
            /// </summary>
            private static TextBlock CreateBoundText(string path)
            {
                TextBlock textBlock = new TextBlock();
                // The binding has no explicit source, so it resolves the path against the block's
                // DataContext and follows that item's property as it changes.
                textBlock.Bind(TextBlock.TextProperty, new Binding(path));
                return textBlock;
            }
        }
    }
}
