/*
 * What the application menu asks of the shell beyond its pages: a new project and a .env file on
 * the Environments page, another app's export read into the vault (ExportImportViewModel over the
 * page), an item shared as a link (the share dialog over the page), a link opened (the received
 * share over the page), the generator dialog, the search box, and whether anything covers the
 * page. The window supplies the file chooser and opens the generator's window.
 */
using Avalonia;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Notifications;
using Qualelia.App.Navigation;
using Qualelia.Core;
using Qualelia.Core.Account;
using Qualelia.Core.Sharing;

namespace Qualelia.App.ViewModels;

internal sealed partial class ShellViewModel
{
    /// <summary>Asks the person for a file to import; set by the window.</summary>
    internal Func<Task<string?>>? ChooseImportFile { get; set; }

    /// <summary>Another app's export being read and imported, over the page.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasImport))]
    internal partial ExportImportViewModel? Importing { get; private set; }

    internal bool HasImport => Importing is not null;

    /// <summary>The share dialog for one item, over the page.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasShare))]
    internal partial SharingViewModel? Sharing { get; private set; }

    internal bool HasShare => Sharing is not null;

    /// <summary>A share link being opened, over the page.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasReceived))]
    internal partial ReceiveShareViewModel? Received { get; private set; }

    internal bool HasReceived => Received is not null;

    /// <summary>Whether the generator's window is open over the shell; the window sets it.</summary>
    [ObservableProperty]
    internal partial bool HasGeneratorDialog { get; set; }

    /// <summary>Whether an item sheet covers the page; the sheets set it.</summary>
    [ObservableProperty]
    internal partial bool HasSheet { get; set; }

    /// <summary>Whether the shell waits for a touch of a hardware key; the key's prompt sets it.</summary>
    [ObservableProperty]
    internal partial bool IsWaitingForTouch { get; set; }

    /// <summary>The window's tables: the one order of its items and trash lists, kept with the window's layout.</summary>
    internal TableStates Tables { get; } = new();

    /// <summary>The table on the page whose order View › Reset List Order resets: the items' or the trash's, while its page shows.</summary>
    internal TableState? TableInView => Content switch { EntriesViewModel items => items.Table, TrashViewModel trash => trash.Table, _ => null };

    /// <summary>Asks the window to open the generator.</summary>
    internal event EventHandler? GeneratorRequested;

    /// <summary>Asks the page's search box for the keyboard.</summary>
    internal event EventHandler? SearchFocusRequested;

    internal void FocusSearch() => SearchFocusRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>The items page, with the keyboard in its search box.</summary>
    internal void StartSearch()
    {
        Current = Destinations.Of(DestinationKind.Entries);
        FocusSearch();
    }

    /// <summary>Whether leaving for <paramref name="leave"/> asks first about a link opened and not saved; <paramref name="then"/> runs on yes.</summary>
    internal bool AsksBeforeDroppingShare(ShareLeave leave, Action then) => Received?.AskBeforeLeaving(leave, then) == true;

    [RelayCommand]
    private void NewProject()
    {
        Current = Destinations.Of(DestinationKind.EnvSets);
        if (Content is EnvSetsViewModel sets) sets.NewProjectCommand.Execute(null);
    }

    /// <summary>Import .env: the Environments page, with the open project's file chooser.</summary>
    [RelayCommand]
    private void ImportEnv()
    {
        Current = Destinations.Of(DestinationKind.EnvSets);
        if (Content is EnvSetsViewModel sets) sets.ImportEnvCommand.Execute(null);
    }

    private bool CanImport() => Session.IsUnlocked && !HasImport && !HasKeePassImport;

    [RelayCommand(CanExecute = nameof(CanImport))]
    private async Task Import()
    {
        if (ChooseImportFile is not null && await ChooseImportFile() is { } path)
            await ImportFrom(path);
    }

    private Task ImportFrom(string path)
    {
        if (Qualelia.Core.Import.KdbxImport.Inspect(path, out _) is not null)
        {
            ImportKeePass(path);
            return Task.CompletedTask;
        }

        var import = new ExportImportViewModel(Session, path, text => Notice = text, chooseAnother: () => { Importing = null; return ImportCommand.ExecuteAsync(null); }, post: UiThread.Post);
        import.PropertyChanged += OnImported;
        import.Closed += (_, _) => { if (Importing == import) Importing = null; ImportCommand.NotifyCanExecuteChanged(); };
        Importing = import;
        ImportCommand.NotifyCanExecuteChanged();
        return import.ReadAsync();
    }

    [RelayCommand]
    private void OpenGenerator() => GeneratorRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>The share dialog for <paramref name="item"/>.</summary>
    [RelayCommand(CanExecute = nameof(CanShare))]
    private void Share(EntryName? item)
    {
        if (item is null || Shown.Unlocked is not { } vault) return;
        var transport = ShareClient.CreateTransport();
        var accounts = new AccountStore(Shown.Home);
        SharingViewModel? sharing = null;
        sharing = new SharingViewModel(new ShareService(new ShareClient(transport), accounts, Shown.Clock), vault, Shown.Clock,
            () => Shown.Write(_ => true, changed => changed), item, new AccountSignIn(new AccountClient(transport), accounts, Shown.Clock),
            Clipboard, () => { if (Sharing == sharing) Sharing = null; sharing?.Dispose(); }, (Application.Current as App)?.Terms);
        Sharing = sharing;
    }

    private bool CanShare(EntryName? item) => item is not null && Shown.IsUnlocked;

    /// <summary>Opens a share link over the page: the one <paramref name="address"/> names, else one the person pastes.</summary>
    [RelayCommand]
    private void OpenShareLink(ShareAddress? address)
    {
        var transport = ShareClient.CreateTransport();
        var accounts = new AccountStore(Session.Home);
        ReceiveShareViewModel? received = null;
        received = new ReceiveShareViewModel(address, new ShareOpener(new ShareClient(transport), accounts), Clipboard,
            () => [new SaveInChoice(Shown, string.Empty, VaultName ?? string.Empty)], (text, _) => ItemsChanged(text),
            () => { if (Received == received) Received = null; }, Session.Clock,
            new AccountSignIn(new AccountClient(transport), accounts, Session.Clock), (Application.Current as App)?.Terms);
        Received = received;
        _ = received.StartAsync();
    }
}
