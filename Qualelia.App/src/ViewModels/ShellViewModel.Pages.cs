/*
 * The shell's pages for the items, each over the vault shown: the one whose place was picked last in
 * the sidebar while it stays open, else the window's own. The Entries place shows the EntriesViewModel (kept while that
 * vault is shown, read afresh each time it is shown) and Trash a TrashViewModel; both copy through
 * the one ClipboardCountdown the shell holds, over the app window's clipboard. Security shows a
 * RecommendationsViewModel, whose rows open their item on the Entries page, and Environments an
 * EnvSetsViewModel. Settings shows a SettingsViewModel over the app's preferences, Diagnostics a
 * DiagnosticsViewModel over the app's crash reporting and the vault's authority. Activity
 * shows the vault's audit log in a LogViewModel; Share links the links this vault sent in a
 * SharingViewModel; Scoped Tokens a ScopedTokensViewModel; Agents an
 * AgentActivityViewModel over the vault's authority, which starts looking for the AI tools on this
 * computer.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Qualelia.App.Clipboard;
using Qualelia.App.Navigation;
using Qualelia.App.Session;
using Qualelia.Core.Audit;

namespace Qualelia.App.ViewModels;

internal sealed partial class ShellViewModel
{
    private ClipboardCountdown? _clipboard;
    private EntriesViewModel? _items;

    /// <summary>The vault whose place was picked last in the sidebar; null for the window's own.</summary>
    private AppVaultSession? _picked;

    /// <summary>The vault the pages show: the one whose place was picked in the sidebar, else the window's own.</summary>
    internal AppVaultSession Shown => _picked ?? Session;

    /// <summary>The clipboard every page copies through, with its countdown (Edit › Clear the clipboard now).</summary>
    internal ClipboardCountdown Clipboard => _clipboard ??= new ClipboardCountdown(
        new AvaloniaAppClipboard(() => (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow),
        Session.Clock);

    /// <summary>The shown vault's name, as the list screens show it beside their title.</summary>
    internal string? VaultName => Shown.VaultPath is { } path ? System.IO.Path.GetFileNameWithoutExtension(path) : null;

    /// <summary>The items page of the shown vault, made when first shown; after its items change the sidebar counts them again.</summary>
    internal EntriesViewModel Items => _items ??= new EntriesViewModel(Shown, Clipboard, Shown.Clock, Tables.Items) { ItemsChanged = Recount, Picker = Picker };

    /// <summary>Says <paramref name="notice"/> after the vault's items changed off the items screen; the list and the counts follow, as after an edit there.</summary>
    private void ItemsChanged(string notice)
    {
        Notice = notice;
        Items.RefreshChanged();
    }

    /// <summary>An import over the page has imported: the list and the counts follow at once, as after an edit on the items screen.</summary>
    private void OnImported(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ExportImportViewModel.IsImported) && sender is ExportImportViewModel { IsImported: true } or KeePassImportViewModel { IsImported: true })
            Items.RefreshChanged();
    }

    /// <summary>The preferences the settings page changes; set by the app.</summary>
    internal DesktopPreferences? Preferences { get; init; }

    /// <summary>The crash reports the diagnostics page shows and switches; set by the app.</summary>
    internal CrashReporting? Crashes { get; init; }

    /// <summary>The file dialogs the settings page and the items' attachments ask for; set by the app.</summary>
    internal IVaultFilePicker? Picker { get; init => field = Items.Picker = value; }

    /// <summary>The heading of the "+" menu.</summary>
    internal string NewItemHeading => Resources.Strings.NewItem;

    /// <summary>"More templates…": the items page with the new-item panel open on its templates.</summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private void NewItem() => NewItemOfKind(ItemTemplate.Login);

    /// <summary>A template of the "+" menu: the items page with the new-item panel open on it.</summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private void NewItemOfKind(ItemTemplate template)
    {
        Current = Destinations.Of(DestinationKind.Entries);
        Items.BeginAddOfKindCommand.Execute(template);
    }

    /// <summary>The items page, with the item chosen (the security page's rows open their item so, and its Change password in its editor).</summary>
    private void OpenItem(Qualelia.Core.EntryName entry)
    {
        Current = Destinations.Of(DestinationKind.Entries);
        Items.Selected = Items.Rows.FirstOrDefault(row => row.Title == entry.Title && row.GroupPath == entry.GroupPath);
    }

    /// <summary>The authority answering agents for the shown vault, where the window serves a vault set.</summary>
    private AppAuthority? Authority => Vaults?.All.FirstOrDefault(open => open.Session == Shown)?.Authority;

    /// <summary>A trash page left stops following the window's trash table.</summary>
    partial void OnContentChanged(object? oldValue, object? newValue) => (oldValue as TrashViewModel)?.Dispose();

    partial void Paging(Destination value)
    {
        switch (value.Kind)
        {
            case DestinationKind.Entries:
                Items.Refresh();
                Content = Items;
                break;
            case DestinationKind.Trash:
                Content = new TrashViewModel(Shown, Tables.Trash) { ItemsChanged = Recount };
                break;
            case DestinationKind.EnvSets:
                Content = new EnvSetsViewModel(Shown, Clipboard, Picker, OpenItem) { ItemsChanged = Recount };
                break;
            case DestinationKind.Recommendations:
                var recommendations = new RecommendationsViewModel(Shown);
                recommendations.OpenRequested += (_, opening) =>
                {
                    OpenItem(opening.Entry);
                    if (opening.ChangePassword)
                        Items.Detail?.EditCommand.Execute(null);
                };
                recommendations.Merged += (_, _) => Items.RefreshChanged();
                Content = recommendations;
                break;
            case DestinationKind.Log when Shown.Identity is { } identity:
                Content = new LogViewModel(QualeliaHome.AuditPath(Shown.Home, identity),
                    () => Shown.Unlocked is { } vault ? AuditCheckpointKey.Read(vault, identity) : null, Clipboard, Shown.Clock);
                break;
            case DestinationKind.Tokens:
                Content = new ScopedTokensViewModel(Shown, Clipboard);
                break;
            case DestinationKind.AgentActivity:
                if (Authority is not { } answering)
                    break;
                var agents = new AgentActivityViewModel(answering, Clipboard, Qualelia.Core.Clients.McpClientMachine.ForTheApp(),
                    new Qualelia.Core.Processes.SystemProcessRunner(),
                    () => McpBridgeTargetResult.ForDesktop(AppContext.BaseDirectory, Qualelia.Core.Clients.McpAppImage.ForThisProcess()!,
                        Environment.GetEnvironmentVariable("PATH") ?? string.Empty),
                    () => Current = Destinations.Of(DestinationKind.Log), Shown.Clock);
                Content = agents;
                _ = agents.LookAsync();
                break;
            case DestinationKind.Settings when Preferences is not null:
                Content = new SettingsViewModel(Shown, Preferences, Picker, Authority, Clipboard);
                break;
            case DestinationKind.Sharing when Shown.Unlocked is { } vault:
                Content = new SharingViewModel(new Qualelia.Core.Sharing.ShareService(new Qualelia.Core.Sharing.ShareClient(Qualelia.Core.Sharing.ShareClient.CreateTransport()),
                    new Qualelia.Core.Account.AccountStore(Shown.Home), Shown.Clock), vault, Shown.Clock, () => Shown.Write(_ => true, changed => changed));
                break;
            case DestinationKind.Diagnostics:
                Content = new DiagnosticsViewModel(Shown, System.Environment.GetEnvironmentVariable(Qualelia.Core.Audit.QualeliaHome.Variable),
                    Crashes, Authority, Clipboard);
                break;
        }
    }
}
