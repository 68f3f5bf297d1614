/*
 * Sidebar model that maps each place to a title, an icon, a new-item template and the entry kinds
 * it holds, and counts a vault's entries for each place. VaultSection.Count reads the unlocked
 * vault once. It reads tags first and adds each entry to every place that holds its kind. It then
 * sets Environments from the project list and Favorites and Shared from tags. A weak reference to
 * the counted vault lets CountsVaultOpenNow tell whether those numbers still describe the
 * session's vault. Count has to be called again whenever that vault changes. PlaceRow, VaultRow
 * and AccountRow are records built from these sections, and their ToString gives each row's
 * readable text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

internal sealed record FileDrop(string Caption, Action Take, bool OnItem);

/// <summary>
/// The sidebar's places, and what each one looks like: its name, its icon, what it holds. Nothing
/// here reaches the session. This says what each place is called, nothing about whether it is
/// there or who owns it.
/// </summary>
internal static class ItemPlaces
{
    /// <summary>
    /// Matched ordinally in Count, so only this exact lowercase tag adds to the Favorites count.
    /// </summary>
    internal const string FavoriteTag = "favorite";

    /// <summary>What a place is called.</summary>
    internal static string Title(ItemPlace place) => place switch
    {
        ItemPlace.Logins => Strings.Logins,
        ItemPlace.ApiKeys => Strings.ApiKeys,
        ItemPlace.Environments => Strings.Environments,
        ItemPlace.Cards => Strings.Cards,
        ItemPlace.Notes => Strings.Notes,
        ItemPlace.Servers => Strings.ServerPlace,
        ItemPlace.Databases => Strings.DatabasePlace,
        ItemPlace.Other => Strings.OtherPlace,
        ItemPlace.Trash => Strings.Trash,
        ItemPlace.Favorites => Strings.Favorites,
        ItemPlace.Shared => Strings.SharedWithMe,
        _ => Strings.AllItems,
    };

    /// <summary>The glyph CommonLucide carries for it.</summary>
    internal static string Icon(ItemPlace place) => place switch
    {
        ItemPlace.Logins => "globe",
        ItemPlace.ApiKeys => "key",
        ItemPlace.Environments => "braces",
        ItemPlace.Cards => "credit-card",
        ItemPlace.Notes => "file-text",
        ItemPlace.Servers => "server",
        ItemPlace.Databases => "database",
        ItemPlace.Other => "ellipsis",
        ItemPlace.Trash => "trash",
        ItemPlace.Favorites => "star",
        ItemPlace.Shared => "users",
        _ => "inbox",
    };

    /// <summary>
    /// A place is listed when it holds something, so empty kind-places stay hidden -- except these,
    /// which are listed whether they hold anything or not, so their empty states read: All items,
    /// Logins, Environments and Trash.
    /// </summary>
    internal static bool ShownEmpty(ItemPlace place) =>
        place is ItemPlace.All or ItemPlace.Logins or ItemPlace.Environments or ItemPlace.Trash;

    /// <summary>Whether a place holds an entry of this kind.</summary>
    internal static bool Holds(ItemPlace place, EntryKind kind) => place switch
    {
        ItemPlace.All => true,
        ItemPlace.Logins => kind is EntryKind.Login,
        ItemPlace.ApiKeys => kind is EntryKind.ApiKey,
        ItemPlace.Cards => kind is EntryKind.Card,
        ItemPlace.Notes => kind is EntryKind.Note,
        ItemPlace.Servers => kind is EntryKind.Server,
        ItemPlace.Databases => kind is EntryKind.Database,
        ItemPlace.Other => kind is EntryKind.Password or EntryKind.Identity or EntryKind.SshKey or EntryKind.Wifi,
        _ => false,
    };

    /// <summary>What a new item opens as here: the matching template for a kind-place.</summary>
    internal static ItemTemplate? TemplateOf(ItemPlace place) => place switch
    {
        ItemPlace.Logins => ItemTemplate.Login,
        ItemPlace.ApiKeys => ItemTemplate.ApiKey,
        ItemPlace.Cards => ItemTemplate.Card,
        ItemPlace.Notes => ItemTemplate.Note,
        ItemPlace.Servers => ItemTemplate.Server,
        ItemPlace.Databases => ItemTemplate.Database,
        _ => null,
    };

    /// <summary>Shown places, in sidebar order.</summary>
    internal static IReadOnlyList<ItemPlace> InOrder { get; } =
    [
        ItemPlace.All,
        ItemPlace.Logins,
        ItemPlace.ApiKeys,
        ItemPlace.Environments,
        ItemPlace.Cards,
        ItemPlace.Notes,
        ItemPlace.Servers,
        ItemPlace.Databases,
        ItemPlace.Other,
        ItemPlace.Trash,
    ];
}

/// <summary>
/// One account heading: its name and the vaults it is made of.
/// </summary>
internal sealed record AccountSection(
    string Title,
    IReadOnlyList<VaultSection> Vaults)
{
    /// <summary>
    /// The local vault's owner: "On this Mac" on a Mac, its machine's own vocabulary.
    /// </summary>
    internal static string LocalTitle => OperatingSystem.IsMacOS() ? Strings.OnThisMac : Strings.OnThisPc;
}

/// <summary>
/// One vault heading: a named store whose places the sidebar shows underneath it. A vault is
/// named by its file; the place list underneath reads each one's own entries, never a mixed pool.
/// </summary>
internal sealed class VaultSection
{
    /// <summary>
    /// Fallback source for the vault path, asked only while the session reports none.
    /// </summary>
    private readonly Func<string?> _heldPath;
    /// <summary>
    /// Holds keys only for places that got at least one entry or were assigned directly; CountOf
    /// reads a missing key as 0.
    /// </summary>
    private readonly Dictionary<ItemPlace, int> _counts = [];
    /// <summary>
    /// Held weakly so the counts do not keep a vault object alive; null means no count has finished
    /// successfully since the last reset.
    /// </summary>
    private WeakReference<Vault>? _counted;
    /// <summary>
    /// Last path seen, written by the VaultPath getter. It lets a locked vault keep naming its file
    /// after both the session and the fallback return null, and starts empty so Title shows the
    /// locked label.
    /// </summary>
    private string _knownPath = string.Empty;

    /// <summary>Whether the sidebar shows this vault's places.</summary>
    internal bool IsExpanded { get; set; } = true;

    /// <summary>
    /// The projects the last enumeration read, carried with the vault's other counts; empty until
    /// an enumeration succeeds.
    /// </summary>
    internal IReadOnlyList<ProjectListing> Projects { get; private set; } = [];

    internal VaultSection(AppVaultSession session, Func<string?>? heldPath = null)
    {
        ArgumentNullException.ThrowIfNull(session);
        Session = session;
        // Never left null, so VaultPath can call it without a check; by default it always answers
        // null.
        _heldPath = heldPath ?? (static () => null);
    }

    /// <summary>The session this section lists: the same seam the window's vault controls are wired to.</summary>
    internal AppVaultSession Session { get; }

    /// <summary>
    /// The vault's heading: its file's own name, or the locked-vault label while no file is known.
    /// </summary>
    internal string Title => VaultPath.Length > 0
        ? EntryNameSanitizer.Sanitize(Path.GetFileNameWithoutExtension(VaultPath), EntryNameSanitizer.MaximumLength).Text
        : Strings.LockedVault;

    /// <summary>
    /// The file this vault stands for: the session's own while a file is loaded (authoritative then),
    /// else the path this section was enumerated with -- what lets a locked vault still name its file.
    /// </summary>
    internal string VaultPath => _knownPath = Session.VaultPath ?? _heldPath() ?? _knownPath;

    /// <summary>
    /// Read live from the session, so it can change without a new Count.
    /// </summary>
    internal bool IsLocked => !Session.IsUnlocked;

    /// <summary>Entries in a place, as of the last enumeration.</summary>
    internal int CountOf(ItemPlace place) => _counts.GetValueOrDefault(place);

    /// <summary>
    /// Whether the counts describe the vault open right now: the counted vault is the same object
    /// the session holds unlocked, or neither is there.
    /// </summary>
    internal bool CountsVaultOpenNow =>
        (Session.Unlocked is { } unlocked && _counted?.TryGetTarget(out var counted) == true && ReferenceEquals(counted, unlocked))
        || (Session.Unlocked is null && _counted is null);

    /// <summary>
    /// Enumerates the unlocked vault's items once, so each place shows how many it holds. Walks every
    /// item -- the grid's own enumeration is filtered to the selected place, so it cannot supply the
    /// other places' counts; this supplies all of them.
    /// </summary>
    internal void Count()
    {
        // Everything is reset before reading, so a locked session or a failed count never shows
        // the previous vault's numbers.
        _counts.Clear();
        _counted = null;
        Projects = [];
        var vault = Session.Unlocked;
        if (vault is null)
        {
            // With nothing unlocked, _counted stays null, which CountsVaultOpenNow treats as
            // current while the session also holds no vault.
            return;
        }

        try
        {
            // An entry's tags decide its kind, so they are read first.
            var tagsByPath = EntriesViewModel.TagsByName(vault);
            // Trashed entries are skipped. Holds is false for Trash, so this loop never adds to
            // the Trash count.
            foreach (var item in vault.ReadEntries(includeTrash: false).Where(entry => !ReservedGroups.IsReserved(entry.GroupPath)))
            {
                // Tags are looked up by group path and title together, and an entry with no tags
                // there gets an empty list.
                var kind = EntryKinds.Of(item, tagsByPath.GetValueOrDefault(item.Path) ?? []);
                // One entry counts toward every place that holds its kind: a Totp entry adds 1 to
                // All and 1 to Logins, and nothing to Environments, Favorites or Shared.
                foreach (var place in ItemPlaces.InOrder.Where(place => ItemPlaces.Holds(place, kind)))
                {
                    // GetValueOrDefault starts a place's first entry at 0, so one Login yields
                    // Logins = 1.
                    _counts[place] = _counts.GetValueOrDefault(place) + 1;
                }
            }

            // The Environments count is the number of PROJECTS with content, not the
            // value entries that happen to carry an environment tag -- two projects
            // for the same stage are both listed, so counting values would read one.
            var projectList = ProjectCatalog.Read(vault).Projects;
            // Assigned rather than added, so the project count alone decides this number. Three
            // projects give 3 whatever their entries hold.
            _counts[ItemPlace.Environments] = projectList.Count;

            // Favorites and Shared are not kinds of entry; they are tags, carried by
            // any kind.
            var tags = vault.ReadTags();
            // Each tagged item counts once, since Contains only asks whether the tag is there.
            _counts[ItemPlace.Favorites] = tags.Count(item => item.Tags.Contains(ItemPlaces.FavoriteTag, StringComparer.Ordinal));
            // Same test as Favorites with the "shared" tag, exact case, and one per item.
            _counts[ItemPlace.Shared] = tags.Count(item => item.Tags.Contains("shared", StringComparer.Ordinal));
            // Published whole, only on success.
            Projects = projectList;
            // Set last, so any throw above leaves _counted null from the reset.
            _counted = new WeakReference<Vault>(vault);
        }
        catch (ObjectDisposedException)
        {
            // A vault disposed mid-count drops the partial numbers. With _counted still null, the
            // counts read as stale unless the session now holds no vault. Other exceptions are not
            // caught and reach the caller with _counts partly filled.
            _counts.Clear();
            Projects = [];
        }
    }
}

/// <summary>One place heading in the popup's sidebar. <see cref="Vault"/> null is the all-vaults "All"; set, it is that vault's.</summary>
internal sealed record PlaceRow(VaultSection? Vault, ItemPlace Place, string Count)
{
    /// <summary>
    /// Only a row with no vault whose place is All gets the all-accounts title. A vault-less row
    /// for any other place uses that place's own title.
    /// </summary>
    internal string Title => Vault is null && Place == ItemPlace.All ? Strings.AllAccounts : ItemPlaces.Title(Place);

    internal string Icon => Vault is null && Place == ItemPlace.All ? "layers" : ItemPlaces.Icon(Place);

    /// <summary>Whether this row belongs to no vault: the All Accounts row.</summary>
    internal bool IsTop => Vault is null;

    /// <summary>
    /// The prefix depends on whether the row has a vault. The top All row gives "AllAll", and a
    /// vault's Logins row gives "PlaceLogins".
    /// </summary>
    internal string AutomationId => $"{(IsTop ? "All" : "Place")}{Place}";

    /// <summary>
    /// A row with count "3" reads "Logins, 3", and an empty count leaves just the title.
    /// </summary>
    public override string ToString() => Count.Length > 0 ? $"{Title}, {Count}" : Title;
}

/// <summary>
/// The vault's heading row: its name, whether its places are listed, whether it is locked --
/// and its save state, carried beside the vault it concerns rather than as a row of its own.
/// </summary>
internal sealed record VaultRow(VaultSection Vault, bool IsExpanded, bool IsLocked, string SaveMark = "")
{
    /// <summary>Whether there is anything said about the vault's save (its own, or an account-wide fact).</summary>
    internal bool HasSaveMark => SaveMark.Length > 0;

    /// <summary>
    /// Read from the section on each access, so it follows the section's current path.
    /// </summary>
    internal string Title => Vault.Title;

    /// <summary>
    /// A locked vault cannot be expanded, whatever IsExpanded says.
    /// </summary>
    internal bool IsExpandable => !IsLocked;

    internal string Chevron => IsExpanded ? "chevron-down" : "chevron-right";

    /// <summary>
    /// An expanded vault named Work gives "Hide Work's places", and a collapsed one gives "Show
    /// Work's places".
    /// </summary>
    internal string FoldLabel => $"{(IsExpanded ? "Hide" : "Show")} {Title}'s places";

    /// <summary>
    /// Empty parts are dropped. An unlocked vault with no save mark reads "Work", and a locked one
    /// with a mark reads "Work, locked, " followed by the mark.
    /// </summary>
    public override string ToString() =>
        string.Join(", ", new[] { Title, IsLocked ? "locked" : string.Empty, SaveMark }.Where(part => part.Length > 0));
}

/// <summary>One account row: who is signed in -- distinct from every vault under them.</summary>
internal sealed record AccountRow(string Title)
{
    /// <summary>
    /// The row reads as its title alone, with nothing added.
    /// </summary>
    public override string ToString() => Title;
}
