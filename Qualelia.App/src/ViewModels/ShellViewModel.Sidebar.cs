/*
 * The shell's sidebar over the vault set: one VaultRow per listed vault, its places beneath it when
 * it is unlocked and expanded, and the locked page for a vault of the set that is locked. Locking or
 * closing one vault from its row leaves the others as they are. A file dropped on the window is
 * offered as a vault to open beside these.
 */
using Qualelia.App.Navigation;
using Qualelia.App.Session;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

internal sealed partial class ShellViewModel
{
    private readonly Dictionary<AppVaultSession, VaultSection> _sections = [];

    /// <summary>Set while a rebuilt sidebar marks the place it showed before.</summary>
    private bool _remarking;

    /// <summary>The locked page for the vault picked in the sidebar while it is locked.</summary>
    internal LockedVaultViewModel? Locked { get; private set; }

    partial void RefreshSidebar()
    {
        var rows = new List<object> { new AccountRow(AccountSection.LocalTitle) };
        if (Vaults is null)
            return;
        foreach (var open in Vaults.Listed)
        {
            if (!_sections.TryGetValue(open.Session, out var section))
                _sections[open.Session] = section = new VaultSection(open.Session, () => Vaults.PathOf(open.Session));
            if (!section.CountsVaultOpenNow)
                section.Count();
            rows.Add(new VaultRow(section, section.IsExpanded, section.IsLocked));
            if (section.IsExpanded && !section.IsLocked)
                rows.AddRange(ItemPlaces.InOrder
                    .Where(place => ItemPlaces.ShownEmpty(place) || section.CountOf(place) > 0)
                    .Select(place => new PlaceRow(section, place, section.CountOf(place) is var count and > 0 ? count.ToString(System.Globalization.CultureInfo.CurrentCulture) : "")));
        }
        var shown = SelectedSidebarRow as PlaceRow;
        SidebarRows.Clear();
        foreach (var row in rows)
            SidebarRows.Add(row);
        // The place shown stays marked under its new count, without opening its page again.
        if (rows.OfType<PlaceRow>().FirstOrDefault(row => row.Vault == shown?.Vault && row.Place == shown?.Place) is { } again)
        {
            _remarking = true;
            SelectedSidebarRow = again;
            _remarking = false;
        }
        if (SelectedSidebarRow is VaultRow { Vault.IsLocked: true } locked)
            ShowLocked(locked.Vault);
        // A vault opened from its locked page gives the page back to the place shown.
        else if (Locked is { Vault.IsLocked: false } opened)
        {
            Locked = null;
            opened.Dispose();
            Paging(Current);
        }
    }

    /// <summary>Counts the places of the vaults again, after the items of one changed.</summary>
    private void Recount()
    {
        foreach (var section in _sections.Values)
            section.Count();
        RefreshSidebar();
    }

    partial void OnSelectedSidebarRowChanged(object? value)
    {
        if (_remarking)
            return;
        if (value is VaultRow { Vault.IsLocked: true } row)
            ShowLocked(row.Vault);
        // A place opens its vault's page: Environments the projects, Trash the trash, the others the items.
        else if (value is PlaceRow place)
        {
            if (place.Vault?.Session is { } picked && picked != Shown)
                Pick(picked);
            var kind = KindOf(place.Place);
            if (Current.Kind == kind) Paging(Current);
            else Current = Destinations.Of(kind);
        }
        else if (value is VaultRow)
            Content = null;
    }

    /// <summary>The pages show <paramref name="picked"/>'s vault from here on; null for the window's own.</summary>
    private void Pick(AppVaultSession? picked)
    {
        _items?.Dispose();
        (_picked, _items) = (picked, null);
    }

    private static DestinationKind KindOf(ItemPlace place) =>
        place switch { ItemPlace.Environments => DestinationKind.EnvSets, ItemPlace.Trash => DestinationKind.Trash, _ => DestinationKind.Entries };

    /// <summary>A page the marked place does not open (one from the rail or the menu) takes the mark off, so a click on the place opens it again.</summary>
    private void Unmark(Destination shown)
    {
        if (SelectedSidebarRow is PlaceRow place && KindOf(place.Place) != shown.Kind)
            SelectedSidebarRow = null;
    }

    private void ShowLocked(VaultSection vault)
    {
        if (Locked?.Vault == vault || UnlockFor is null)
            return;
        Locked?.Dispose();
        Locked = new LockedVaultViewModel(vault, UnlockFor(vault.Session));
        // The form offers the file this vault of the set was added for, not the screen's last choice.
        if (vault.VaultPath.Length > 0)
            Locked.Unlock.Offer(vault.VaultPath);
        Content = Locked;
    }

    partial void Showing(AppVaultSession session, ref bool shown)
    {
        RefreshSidebar();
        if (SidebarRows.OfType<VaultRow>().FirstOrDefault(row => row.Vault.Session == session) is not { } row)
            return;
        SelectedSidebarRow = row;
        shown = true;
    }

    private OpenVault? Of(VaultSection vault) => Vaults?.All.FirstOrDefault(open => open.Session == vault.Session);

    /// <summary>Locks one vault of the set and leaves the rest open.</summary>
    internal Task LockAloneAsync(VaultSection vault) =>
        Of(vault) is { } open ? Vaults!.LockAloneAsync(open) : Task.CompletedTask;

    /// <summary>Locks one vault and takes it out of the set.</summary>
    internal void CloseVault(VaultSection vault)
    {
        if (Of(vault) is { } open)
            Vaults!.Close(open);
    }

    /// <summary>What a dropped file would do here: a vault file opens beside these.</summary>
    internal FileDrop? OfferFile(string path) =>
        UnlockViewModel.VaultFile(path)
            ? new FileDrop($"Open {Path.GetFileNameWithoutExtension(path)}", () => Hand(path), false)
            : null;

    /// <summary>A dropped file nothing here takes.</summary>
    internal void RefuseFile(string path) => Notice = $"{Path.GetFileName(path)} is not a vault, so nothing here takes it.";
}
