/*
 * The main window: a menu button over the screen that is shown (the start screen, or the shell
 * around an open vault). Join hands it the window's session and the two screens' models: while
 * the vault is open the shell shows, else the unlock screen, which offers the vault that was open
 * when it locked. With several vaults (MainWindow.Vaults.axaml.cs) the shell stays while any of
 * them is open. The menu button carries the File commands for vaults; Ctrl+L and Ctrl+O are their
 * chords, and Escape leaves an unlock screen opened over a vault that is still open.
 */
using Avalonia.Controls;
using Avalonia.Input;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Notifications;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.Core;
using Qualelia.Core.Audit;
using Qualelia.Core.Recent;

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

    public MainWindow() => InitializeComponent();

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
        KeyDown += OnChord;
        MenuButton.Flyout = FileMenu();
        ShowScreen();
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
            Screen.Content = _shellView ??= new ShellView { DataContext = _shell };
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

    /// <summary>Opens the vault at <paramref name="path"/> beside the others, where there is a set.</summary>
    partial void OpeningBeside(string path, ref bool served);

    /// <summary>The unlock screen showing, if one is.</summary>
    private UnlockViewModel? Unlocking => Screen.Content is UnlockView { DataContext: UnlockViewModel unlock } ? unlock : null;

    private void Lock()
    {
        if (AnyUnlocked && _shell is not null)
            _shell.LockCommand.Execute(null);
    }

    private void OpenVault()
    {
        if (Unlocking is { } unlock && !AnyUnlocked)
            Commands.Press(unlock.BrowseCommand);
        else
            OpenAnother(null);
    }

    private void OpenRecent(string path)
    {
        if (Unlocking is { } unlock && !AnyUnlocked)
            unlock.Offer(path);
        else
            OpenAnother(path);
    }

    /// <summary>Closes the vault on screen.</summary>
    private void CloseVault()
    {
        var closed = false;
        ClosingInSet(ref closed);
        if (!closed)
            _session?.Lock(VaultLockReason.Closed);
        _choosing = false;
        ShowScreen();
    }

    /// <summary>Closes the vault on screen through the set, where there is one.</summary>
    partial void ClosingInSet(ref bool closed);

    private void OnChord(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape && _choosing)
        {
            _choosing = false;
            ShowScreen();
            e.Handled = true;
            return;
        }
        if (!e.KeyModifiers.HasFlag(Chord))
            return;
        switch (e.Key)
        {
            case Key.L when AnyUnlocked:
                Lock();
                break;
            case Key.O:
                OpenVault();
                break;
            default:
                return;
        }
        e.Handled = true;
    }

    private static KeyModifiers Chord => OperatingSystem.IsMacOS() ? KeyModifiers.Meta : KeyModifiers.Control;

    /// <summary>The File commands for vaults.</summary>
    private MenuFlyout FileMenu()
    {
        var recent = new MenuItem { Header = Strings.OpenRecent };
        var flyout = new MenuFlyout
        {
            Items =
            {
                Item(Strings.OpenVault, new RelayCommand(OpenVault), Key.O),
                recent,
                Item(Strings.CreateAVault, new RelayCommand(() => Commands.Press(Unlocking!.StartCreateCommand), () => Unlocking is not null)),
                Item(Strings.RestoreABackupLabel, new RelayCommand(() => Commands.Press(Unlocking!.StartRestoreCommand), () => Unlocking is not null)),
                new Separator(),
                Item(Strings.LockLabel, new RelayCommand(Lock, () => AnyUnlocked), Key.L),
                Item(Strings.CloseVault, new RelayCommand(CloseVault, () => AnyUnlocked)),
            },
        };
        flyout.Opening += (_, _) =>
        {
            // Reread each time, so the commands and the recent list say how things stand now.
            foreach (var item in flyout.Items.OfType<MenuItem>())
                (item.Command as IRelayCommand)?.NotifyCanExecuteChanged();
            recent.Items.Clear();
            var home = _session?.Home;
            foreach (var vault in home is null ? [] : RecentVaults.Load(QualeliaHome.RecentPath(home)))
                recent.Items.Add(Item(DisplayTextSanitizer.Sanitize(Path.GetFileName(vault.Path), 512).Text,
                    new RelayCommand(() => OpenRecent(vault.Path))));
            recent.IsEnabled = recent.Items.Count > 0;
        };
        return flyout;
    }

    private static MenuItem Item(string header, IRelayCommand command, Key? key = null) => new()
    {
        Header = header,
        Command = command,
        InputGesture = key is { } chord ? new KeyGesture(chord, Chord) : null,
    };
}
