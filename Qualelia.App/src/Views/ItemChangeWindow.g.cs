namespace Qualelia.App.Views {
    using Avalonia.Markup.Xaml;
    using Qualelia.App.ViewModels;

    /// <summary>
    /// ItemChangeWindow
    /// </summary>
    internal sealed partial class ItemChangeWindow : PromptWindow {

        public ItemChangeWindow() {
            AvaloniaXamlLoader.Load(this);
            FrameCard();
        }

        internal ItemChangeWindow(ItemChangeViewModel request) : this() {
            DataContext = request;
        }
    }
}
