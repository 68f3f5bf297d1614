/*
 * The application: loads the theme, builds the main window and the parts the start joins to it,
 * and disposes them in order when the app quits.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input.Platform;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform;
using Qualelia.App.Globalization;
using Qualelia.App.Notifications;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.App.Terms;
using Qualelia.App.ViewModels;
using Qualelia.App.Theme;
using Qualelia.App.Views;
using Qualelia.Core.Audit;
using Qualelia.Core.Ownership;

namespace Qualelia.App;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    private ISystemNotifications? _notifications;
    private CrashReporting? _crashes;
    private AppUpdates? _updates;
    private AppVaultSession? _session;
    private QuickUnlockCopies? _quick;
    private IdleWatcher? _idle;
    /// <summary>What the idle watcher drives: the window's session, or the set it belongs to.</summary>
    private IIdleWatched? _watched;

    /// <summary>The terms of use this device agrees to, asked in a dialog over the main window.</summary>
    internal TermsGate? Terms { get; private set; }

    /// <summary>Checking for and installing updates, for the menu and the settings page.</summary>
    internal AppUpdates? Updates => _updates;

    /// <summary>Whether an agent's request earns a system notice: none while the window is in front.</summary>
    internal RequestNotices? RequestNotices { get; private set; }

    public override void OnFrameworkInitializationCompleted()
    {
        FontWeights.Pin(this, FontManager.Current);
        if (ReadingDirection.Of(System.Globalization.CultureInfo.CurrentUICulture) == FlowDirection.RightToLeft)
            Styles.Add(ReadingDirection.RightToLeftWindows());
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var window = new MainWindow();
            desktop.MainWindow = window;
            _notifications = SystemNotifications.ForThisProcess();
            new CalmPermission(_notifications, () => false).Offer();
            RequestNotices = new RequestNotices(_notifications, TimeProvider.System, () => window.IsActive);
            StartVaults(window);
            // A vault file or qualelia:// link the program was started with.
            _ = window.Take(HandedFile.HandedBy(desktop.Args ?? [], Environment.CurrentDirectory));
            desktop.Exit += (_, _) => Quit();
        }
        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// The window's vault session under this home, the unlock screen and the shell over it, quick
    /// unlock where the machine has one, the vault set where it can be served, and the idle lock.
    /// </summary>
    private void StartVaults(MainWindow window)
    {
        var home = QualeliaHome.Resolve(null);
        var preferences = new DesktopPreferences(home);
        // The look the settings chose; the system's unless set.
        if (preferences.Current.Theme != Qualelia.Core.Settings.AppTheme.System)
            RequestedThemeVariant = SettingsViewModel.VariantOf(preferences.Current.Theme);
        // Crashes are kept in the outbox and sent only once the terms are agreed and sending is on.
        _crashes = CrashReporting.ForThisProcess(home, preferences);
        _crashes.Hook();
        _crashes.Start();
        // Where this copy can replace itself (on Linux, an AppImage), the feed is checked while the
        // preference is on; a ready install starts the staged copy once this process has ended.
        _updates = new AppUpdates(CoreUpdater.ForThisProcess(home), preferences, TimeProvider.System, UiThread.Post)
        {
            Relaunch = install =>
            {
                install.Launch(Environment.ProcessId);
                (ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
            },
        };
        _updates.Start();
        Terms = new TermsGate(preferences)
        {
            Ask = asking => new TermsAgreementWindow { DataContext = asking }.ShowDialog(window),
        };
        // Touch ID or Windows Hello where the machine has one; none on Linux, and then no quick copies.
        var keys = MachineQuickUnlock.Keys(home);
        _quick = keys is null ? null : new QuickUnlockCopies(keys);
        _session = new AppVaultSession(home, AppVaultSession.Clamp(preferences.IdleTimeout));
        _watched = _session;
        preferences.Changed += (_, _) => _session.IdleTimeout = AppVaultSession.Clamp(preferences.IdleTimeout);
        UnlockViewModel UnlockFor(AppVaultSession session) =>
            new(session, window.Picker, _quick, () => window.Clipboard?.TryGetTextAsync() ?? Task.FromResult<string?>(null));
        var unlock = UnlockFor(_session);
        var shell = new ShellViewModel(_session, window.OpenAnother) { UnlockFor = UnlockFor, Preferences = preferences, Picker = window.Picker, Crashes = _crashes };
        window.Join(_session, unlock, shell);
        Serving(window, preferences, unlock, shell);
        QuickSearching(window, shell);
        _idle = new IdleWatcher(window, _watched, () => preferences.LockWhenMinimized, LockMinimized);
        Tray(window, preferences);
    }

    /// <summary>The tray icon while the settings keep Qualelia there: Open (or a click) brings the window back, Quit Qualelia quits.</summary>
    private void Tray(MainWindow window, DesktopPreferences preferences)
    {
        void Open() => Forward(window);
        var tray = new TrayIcon
        {
            Icon = new WindowIcon(AssetLoader.Open(new Uri("avares://qualelia-app/Assets/qualelia.ico"))),
            ToolTipText = "Qualelia",
            Menu = AppMenu.Native([new AppCommand(Strings.Open, [], () => true, Open),
                new AppCommand(Strings.QuitQualelia, [], () => true, () => (ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown())]),
            IsVisible = preferences.StaysInTray,
        };
        tray.Clicked += (_, _) => Open();
        preferences.Changed += (_, _) => tray.IsVisible = preferences.StaysInTray;
        TrayIcon.SetIcons(this, [tray]);
    }

    /// <summary>The global quick search shortcut, where the desktop offers one (App.QuickSearch.cs).</summary>
    partial void QuickSearching(MainWindow window, ShellViewModel shell);

    /// <summary>Serves the window's session within a vault set, where the set can be served.</summary>
    partial void Serving(MainWindow window, DesktopPreferences preferences, UnlockViewModel unlock, ShellViewModel shell);

    /// <summary>Minimizing locks, where the preference says so.</summary>
    private void LockMinimized()
    {
        var locked = false;
        LockingSetMinimized(ref locked);
        if (!locked)
            _session?.Lock(VaultLockReason.Minimized);
    }

    partial void LockingSetMinimized(ref bool locked);

    /// <summary>Lets the set go, where there is one.</summary>
    partial void QuitVaults();

    // The quit order: what was started last is disposed first.
    private void Quit()
    {
        _idle?.Dispose();
        QuitVaults();
        _session?.Dispose();
        _quick?.Dispose();
        _notifications?.Dispose();
        _updates?.Dispose();
        _crashes?.Dispose();
    }
}
