/*
 * Builds the share-links settings view solely by loading its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Qualelia.App.Views
{
    internal sealed partial class SharingView : UserControl
    {
        public SharingView()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
