/*
 * The main window: a menu button over the screen that is shown (the start screen, or the shell
 * around an open vault). Join hands it the window's session and the two screens' models: while
 * the vault is open the shell shows, else the unlock screen, which offers the vault that was open
 * when it locked. With several vaults (MainWindow.Vaults.axaml.cs) the shell stays while any of
 * them is open. The menu button carries the application's menus (AppCommands, made into a flyout
 * by AppMenu); their chords are answered here, right-clicking a row opens its menu, and Escape
 * leaves an unlock screen opened over a vault that is still open. Its content follows the interface zoom.
 * Join lays it out as it was kept last (place, size, mode, sidebar, zoom, the lists' order), and it keeps that as it closes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.VisualTree;
using Qualelia.App.Notifications;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.Core.Account;
using Qualelia.Core.Audit;
using Qualelia.Core.Ownership;
using Qualelia.Core.Settings;
using Qualelia.Core.Sharing;

namespace Qualelia.App.Views;

public partial class MainWindow : Window
{
    private AppVaultSession? _session;
    private UnlockViewModel? _unlock;
    private ShellViewModel? _shell;
    private IVaultFilePicker? _picker;
    /// <summary>Set while the unlock screen is asked for over an open vault, to open another.</summary>
    private bool _choosing;
    private UnlockView? _unlockView;
    private ShellView? _shellView;
    private AppCommands? _commands;

    public MainWindow()
    {
        InitializeComponent();
        Zoomed();
        InterfaceZoom.Changed += Zoomed;
        Closed += (_, _) => InterfaceZoom.Changed -= Zoomed;
    }

    /// <summary>The window's content scaled by the interface zoom, as View › Zoom sets it.</summary>
    private void Zoomed() => Zoom.LayoutTransform = new ScaleTransform(InterfaceZoom.Factor, InterfaceZoom.Factor);

    /// <summary>The file dialogs over this window.</summary>
    internal IVaultFilePicker Picker => _picker ??= new StorageVaultFilePicker(() => this);

    /// <summary>Joins the window's session and the screens to this window, and shows the screen it calls for.</summary>
    internal void Join(AppVaultSession session, UnlockViewModel unlock, ShellViewModel shell)
    {
        _session = session;
        _unlock = unlock;
        _shell = shell;
        session.Opened += (_, _) => UiThread.Post(Opened);
        session.Locked += (_, _) => UiThread.Post(ShowScreen);
        shell.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(ShellViewModel.WindowTitle) && Screen.Content is ShellView)
                Title = shell.WindowTitle;
        };
        shell.ChooseImportFile = () => (Picker as StorageVaultFilePicker)?.PickExportAsync() ?? Task.FromResult<string?>(null);
        shell.GeneratorRequested += (_, _) => OpenGenerator();
        KeyDown += OnChord;
        // While the settings keep Qualelia in the tray, closing hides the window and the app runs on; quitting still closes it.
        Closing += (_, e) =>
        {
            if (e.CloseReason != WindowCloseReason.WindowClosing || shell.Preferences?.StaysInTray != true)
                return;
            e.Cancel = true;
            Hide();
        };
        AddHandler(ContextRequestedEvent, OnContextRequested);
        JoinMenu();
        Lay(shell);
        Closing += (_, _) => KeepLayout();
        ShowScreen();
    }

    /// <summary>Lays the window out as it was kept last: place, size, mode, sidebar, zoom and the lists' order.</summary>
    private void Lay(ShellViewModel shell)
    {
        if (shell.Preferences?.Current.Window is not { } kept)
            return;
        Position = new PixelPoint(kept.X, kept.Y);
        Width = kept.Width;
        Height = kept.Height;
        WindowState = kept.Mode switch { WindowMode.Maximized => WindowState.Maximized, WindowMode.FullScreen => WindowState.FullScreen, _ => WindowState.Normal };
        shell.SidebarHidden = kept.SidebarHidden;
        InterfaceZoom.Set(kept.ZoomPercent);
        shell.Tables.Read(kept.TableSorts, kept.TableWidths);
    }

    /// <summary>Keeps the window's layout for the next start, as it closes.</summary>
    private void KeepLayout()
    {
        if (_shell is not { Preferences: { } preferences } shell)
            return;
        preferences.KeepWindow(new WindowLayout(Position.X, Position.Y, (int)ClientSize.Width, (int)ClientSize.Height,
            WindowState switch { WindowState.Maximized => WindowMode.Maximized, WindowState.FullScreen => WindowMode.FullScreen, _ => WindowMode.Normal },
            shell.SidebarHidden, InterfaceZoom.Percent, shell.Tables.SortsText, shell.Tables.WidthsText));
    }

    /// <summary>The application's commands, as this window's menu and chords reach them.</summary>
    internal AppCommands? Commands => _commands;

    /// <summary>Makes the commands over this window's session, screens and vault set, and the menu from them.</summary>
    private void JoinMenu()
    {
        if (_session is null || _unlock is null || _shell is null)
            return;
        _commands = new AppCommands(new AppCommandHost
        {
            Session = _session,
            Vaults = () => _vaults,
            Shell = () => Screen.Content is ShellView ? _shell : null!,
            Unlock = () => _unlock,
            Home = _session.Home,
            Window = () => this,
            OpenAnother = OpenAnother,
            About = () => new AboutWindow().ShowDialog(this),
            Quit = () => (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown(),
            OpenWeb = address => { if (address is not null) _ = Launcher.LaunchUriAsync(address); },
            Search = () => _commands?.StartSearch(),
            Updates = (Application.Current as App)?.Updates,
        });
        MenuButton.Flyout = AppMenu.Flyout(_commands);
        // macOS shows the same menus in its menu bar.
        if (_commands.Mac)
            NativeMenu.SetMenu(this, AppMenu.Bar(_commands));
        if (_shellView is not null)
            _shellView.Commands = _commands;
    }

    /// <summary>The generator dialog over this window; the shell is covered while it is open.</summary>
    private void OpenGenerator()
    {
        if (_shell is null)
            return;
        var dialog = GeneratePasswordWindow.Standalone(_shell.Clipboard);
        _shell.HasGeneratorDialog = true;
        dialog.Closed += (_, _) => _shell.HasGeneratorDialog = false;
        dialog.ShowDialog(this);
    }

    /// <summary>A right click on a row that has a menu of its own opens that menu.</summary>
    private void OnContextRequested(object? sender, ContextRequestedEventArgs e)
    {
        if (_commands is null || e.Source is not Control source)
            return;
        foreach (var control in source.GetSelfAndVisualAncestors().OfType<Control>())
        {
            if (control.DataContext is not { } row || !AppCommands.HasContextMenu(row))
                continue;
            if (_commands.ContextMenu(row) is { } entries)
            {
                AppMenu.Context(entries).ShowAt(control, true);
                e.Handled = true;
            }
            return;
        }
    }

    private void Opened()
    {
        _choosing = false;
        ShowScreen();
    }

    /// <summary>Whether a vault of this window is open.</summary>
    private bool AnyUnlocked
    {
        get
        {
            var any = _session?.IsUnlocked == true;
            AnyOfTheSet(ref any);
            return any;
        }
    }

    /// <summary>Whether another vault of the set is open, where there is a set.</summary>
    partial void AnyOfTheSet(ref bool any);

    /// <summary>The screen things call for now.</summary>
    internal void ShowScreen()
    {
        if (_unlock is null || _shell is null)
            return;
        var shown = Screen.Content;
        if (AnyUnlocked && !_choosing)
        {
            Screen.Content = _shellView ??= new ShellView { DataContext = _shell, Commands = _commands };
            Title = _shell.WindowTitle;
            return;
        }
        // Back on the locked page: the form offers the vault that was open here.
        if (!_choosing && _session?.VaultPath is { } path && _unlock.SelectedPath != path && !_unlock.IsCreating && !_unlock.IsRestoring)
            _unlock.Offer(path);
        Screen.Content = _unlockView ??= new UnlockView { DataContext = _unlock };
        Title = "Qualelia";
        if (shown != Screen.Content)
            _unlock.AskQuickUnlockAtOnce();
    }

    /// <summary>Opens another vault: the one at <paramref name="path"/>, or one the person picks.</summary>
    internal async void OpenAnother(string? path)
    {
        if (_unlock is null)
            return;
        path ??= await Picker.PickVaultAsync();
        if (path is null)
            return;
        var served = false;
        OpeningBeside(path, ref served);
        if (served)
            return;
        // One vault at a time: the unlock screen offers it, and opening it takes this one's place.
        _choosing = true;
        _unlock.Offer(path);
        ShowScreen();
    }

    /// <summary>
    /// What the program was started with: a vault file is offered to open, a sign-in link confirms the sign-in this
    /// computer started (waking the one waiting), and a share link opens over the page once the vault is open.
    /// </summary>
    internal Task Take(string? handed)
    {
        if (handed is null || _session is not { } session || _shell is not { } shell)
            return Task.CompletedTask;
        if (!HandedLink.TryParse(handed, out var link))
            OpenAnother(handed);
        else if (link.Kind == HandedLinkKind.SignIn)
            return new AccountSignIn(new AccountClient(ShareClient.CreateTransport()), new AccountStore(session.Home), session.Clock)
                .ConfirmLinkAsync(link.Id, link.Secret, CancellationToken.None);
        else if (ShareAddress.TryRead(handed, out var address))
        {
            void Open(object? sender, EventArgs e)
            {
                session.Opened -= Open;
                UiThread.Post(() => shell.OpenShareLinkCommand.Execute(address));
            }
            session.Opened += Open;
        }
        return Task.CompletedTask;
    }

    /// <summary>Opens the vault at <paramref name="path"/> beside the others, where there is a set.</summary>
    partial void OpeningBeside(string path, ref bool served);

    private void OnChord(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape && _choosing)
        {
            _choosing = false;
            ShowScreen();
            e.Handled = true;
            return;
        }
        if (_commands?.ForChord(e.Key, e.KeyModifiers) is not { } command)
            return;
        command.Run();
        e.Handled = true;
    }
}
