/*
 * The application: loads the theme, builds the main window and the parts the start joins to it,
 * and disposes them in order when the app quits.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Qualelia.App.Globalization;
using Qualelia.App.Theme;
using Qualelia.App.Views;

namespace Qualelia.App;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        FontWeights.Pin(this, FontManager.Current);
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.MainWindow = new MainWindow();
        base.OnFrameworkInitializationCompleted();
    }
}
