/*
 * The shell around the open vault: which destination is showing and its page, the rail of places,
 * the sidebar's visibility, the window title, and the two questions that can stand over the page
 * (discard a draft, or open a vault handed to the app beside this one). It follows the window's
 * session; the session's events arrive on its own thread and are posted to the UI thread before
 * anything here changes. With several vaults open (ShellViewModel.Vaults.cs) locking and the title
 * go through the set, and the sidebar's vault rows and the locked page for a vault of the set are
 * in ShellViewModel.Sidebar.cs, with the row types they are built from.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Navigation;
using Qualelia.App.Notifications;
using Qualelia.App.Session;

namespace Qualelia.App.ViewModels;

/// <summary>What the window shows while a vault is open.</summary>
internal sealed partial class ShellViewModel : ObservableObject, IDisposable
{
    private readonly Action<string?>? _openAnother;
    private Action? _discard, _keep;

    /// <param name="openAnother">Opens a further vault beside this one, at a path or chosen by the person when null.</param>
    internal ShellViewModel(AppVaultSession session, Action<string?>? openAnother = null)
    {
        ArgumentNullException.ThrowIfNull(session);
        Session = session;
        _openAnother = openAnother;
        Rail = [.. Destinations.Places.Select(place => new NavItem(place) { HasDot = place.Kind == DestinationKind.AgentActivity })];
        Current = Destinations.Of(DestinationKind.Entries);
        WindowTitle = "Qualelia";
        Session.Opened += OnOpened;
        Session.Locked += OnVaultsLocked;
        _watch = new VaultFileWatch(session);
        _watch.Changed += OnChangedOutside;
        Refresh();
    }

    private readonly VaultFileWatch _watch;

    /// <summary>The session of the window's own vault.</summary>
    internal AppVaultSession Session { get; }

    /// <summary>Makes the unlock form for a locked vault of the set; set by the window.</summary>
    internal Func<AppVaultSession, UnlockViewModel>? UnlockFor { get; init; }

    /// <summary>The places down the rail.</summary>
    internal IReadOnlyList<NavItem> Rail { get; }

    [ObservableProperty]
    internal partial NavItem? SelectedRailPlace { get; set; }

    /// <summary>The destination showing.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Heading))]
    [NotifyCanExecuteChangedFor(nameof(BackCommand))]
    internal partial Destination Current { get; set; }

    /// <summary>The page's view model, once the destination's own screen is in; null shows only its heading.</summary>
    [ObservableProperty]
    internal partial object? Content { get; private set; }

    internal string Heading => Current.Title;

    /// <summary>The sidebar's rows: accounts, vaults and their places.</summary>
    internal ObservableCollection<object> SidebarRows { get; } = [];

    [ObservableProperty]
    internal partial object? SelectedSidebarRow { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowsSidebar))]
    internal partial bool SidebarHidden { get; set; }

    /// <summary>Whether the sidebar lies over the page rather than beside it (a narrow window).</summary>
    [ObservableProperty]
    internal partial bool SidebarOverlays { get; private set; }

    internal bool ShowsSidebar => !SidebarHidden;

    /// <summary>The window's title: the open vault's name, then the app's.</summary>
    [ObservableProperty]
    internal partial string WindowTitle { get; private set; }

    /// <summary>What the discard question asks about, while it is asked.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasDiscardPrompt))]
    internal partial string? DiscardPrompt { get; private set; }

    internal bool HasDiscardPrompt => DiscardPrompt is not null;

    /// <summary>The vault file handed to the app while this one is open, while the person is asked about it.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasHandedPrompt), nameof(HandedName))]
    internal partial string? HandedPath { get; private set; }

    internal bool HasHandedPrompt => HandedPath is not null;

    internal string? HandedName => HandedPath is null ? null : Path.GetFileNameWithoutExtension(HandedPath);

    /// <summary>A passing word about something the window did not do, such as a dropped file it does not take.</summary>
    [ObservableProperty]
    internal partial string? Notice { get; set; }

    /// <summary>Whether the window's vault file was changed by another program since it was read.</summary>
    internal bool HasVaultChanged => _watch.HasChanged;

    partial void OnCurrentChanged(Destination value)
    {
        SelectedRailPlace = Rail.FirstOrDefault(item => item.Destination.Kind == (value.Parent ?? value.Kind));
        Unmark(value);
        Content = null;
        Paging(value);
    }

    /// <summary>Sets Content to the page of <paramref name="value"/>, for the pages that are in (ShellViewModel.Pages.cs).</summary>
    partial void Paging(Destination value);

    partial void OnSelectedRailPlaceChanged(NavItem? value)
    {
        if (value is not null && value.Destination != Current)
            Current = value.Destination;
    }

    /// <summary>The place with this View-menu number, counting from 1.</summary>
    internal void GoTo(int shortcut)
    {
        if (shortcut >= 1 && shortcut <= Destinations.Places.Count)
            Current = Destinations.Places[shortcut - 1];
    }

    private bool CanGoBack() => Current.HasBack;

    [RelayCommand(CanExecute = nameof(CanGoBack))]
    private void Back() => Current = Destinations.Of(Current.Parent ?? DestinationKind.Entries);

    internal void ToggleSidebar() => SidebarHidden = !SidebarHidden;

    internal void CloseSidebarOverlay() => SidebarOverlays = false;

    /// <summary>Locks the open vault, or every open vault where there are several.</summary>
    [RelayCommand]
    private Task Lock()
    {
        Task? locking = null;
        LockingAll(ref locking);
        return locking ?? Session.LockAsync(VaultLockReason.Manual);
    }

    /// <summary>Locks every vault of the set, where there is one.</summary>
    partial void LockingAll(ref Task? locking);

    /// <summary>Opens a further vault beside the ones open.</summary>
    [RelayCommand]
    private void OpenVault() => _openAnother?.Invoke(null);

    /// <summary>Drops what is in memory for the file as it now is on disk: the vault locks, to be opened again.</summary>
    [RelayCommand(CanExecute = nameof(HasVaultChanged))]
    private Task Reload() => Session.LockAsync(VaultLockReason.Replaced);

    /// <summary>Asks whether to drop <paramref name="draft"/>; <paramref name="discard"/> runs on yes, <paramref name="keep"/> on no.</summary>
    internal void AskDiscard(string draft, Action discard, Action? keep = null)
    {
        _discard = discard;
        _keep = keep;
        DiscardPrompt = draft;
    }

    [RelayCommand]
    private void DiscardDraft()
    {
        var discard = _discard;
        (_discard, _keep, DiscardPrompt) = (null, null, null);
        discard?.Invoke();
    }

    [RelayCommand]
    private void KeepDraft()
    {
        var keep = _keep;
        (_discard, _keep, DiscardPrompt) = (null, null, null);
        keep?.Invoke();
    }

    /// <summary>A vault file was handed to the app while this window shows another: ask before opening it.</summary>
    internal void Hand(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        if (Session.IsUnlocked && string.Equals(Session.VaultPath, Path.GetFullPath(path), StringComparison.Ordinal))
            return;
        HandedPath = Path.GetFullPath(path);
    }

    [RelayCommand]
    private void KeepVault() => HandedPath = null;

    [RelayCommand]
    private void OpenHanded()
    {
        var path = HandedPath;
        HandedPath = null;
        if (path is not null)
            _openAnother?.Invoke(path);
    }

    private void OnVaultsChanged(object? sender, EventArgs e) => UiThread.Post(Refresh);

    /// <summary>The window's vault opened (unlocked, another one chosen, or a backup restored): the page shown reads it again.</summary>
    private void OnOpened(object? sender, EventArgs e) => UiThread.Post(() => { Refresh(); Paging(Current); });

    /// <summary>A vault locked (or closed): where it was the one picked, the pages show the window's own again.</summary>
    private void OnVaultsLocked(object? sender, VaultLockReason e) => UiThread.Post(() =>
    {
        if (_picked is { IsUnlocked: false })
        {
            Pick(null);
            Paging(Current);
        }
        Refresh();
    });

    /// <summary>Reads the vaults again: the title, the reload offer and the sidebar.</summary>
    private void Refresh()
    {
        var named = Session.IsUnlocked && Session.VaultPath is { } path ? Path.GetFileNameWithoutExtension(path) : null;
        Naming(ref named);
        WindowTitle = named is null ? "Qualelia" : $"{named} — Qualelia";
        OnPropertyChanged(nameof(HasVaultChanged));
        ReloadCommand.NotifyCanExecuteChanged();
        RefreshSidebar();
    }

    /// <summary>Shows the vault of <paramref name="session"/>: its places, or its locked page; false where the shell has no page for it.</summary>
    internal bool Show(AppVaultSession session)
    {
        var shown = false;
        Showing(session, ref shown);
        return shown;
    }

    /// <summary>Picks the vault's row in the sidebar, where the rows are in.</summary>
    partial void Showing(AppVaultSession session, ref bool shown);

    /// <summary>The name the title takes where the window's own vault is locked but another of the set is open.</summary>
    partial void Naming(ref string? named);

    /// <summary>The sidebar's rows, rebuilt from the set; nothing until the row types are in.</summary>
    partial void RefreshSidebar();

    public void Dispose()
    {
        Session.Opened -= OnOpened;
        Session.Locked -= OnVaultsLocked;
        _watch.Changed -= OnChangedOutside;
        _watch.Dispose();
        Leaving();
    }

    /// <summary>Lets go of the set's events.</summary>
    partial void Leaving();
}
