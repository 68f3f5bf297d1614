/*
 * The application: loads the theme, builds the main window and the parts the start joins to it,
 * and disposes them in order when the app quits.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Qualelia.App.Globalization;
using Qualelia.App.Notifications;
using Qualelia.App.Theme;
using Qualelia.App.Views;

namespace Qualelia.App;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    private ISystemNotifications? _notifications;

    /// <summary>Whether an agent's request earns a system notice: none while the window is in front.</summary>
    internal RequestNotices? RequestNotices { get; private set; }

    public override void OnFrameworkInitializationCompleted()
    {
        FontWeights.Pin(this, FontManager.Current);
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var window = new MainWindow();
            desktop.MainWindow = window;
            _notifications = SystemNotifications.ForThisProcess();
            new CalmPermission(_notifications, () => false).Offer();
            RequestNotices = new RequestNotices(_notifications, TimeProvider.System, () => window.IsActive);
            desktop.Exit += (_, _) => Quit();
        }
        base.OnFrameworkInitializationCompleted();
    }

    // The quit order: what was started last is disposed first.
    private void Quit()
    {
        _notifications?.Dispose();
    }
}
