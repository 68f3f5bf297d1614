/*
 * The items screen: the open vault's entries as rows, narrowed by Search (title, group, username,
 * URL, tags) and ordered by the window's items table (Table); the chosen row's detail (Detail), its
 * editor (Detail.Edit), and the item commands: add from a template, duplicate, delete to the trash
 * with one step of undo.
 * Reads go to the session's unlocked vault, writes through AppVaultSession.Write so each one is
 * saved; a write that fails leaves its sentence in Error.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.App.Session;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>The vault's items: list, search, detail and the item commands.</summary>
internal sealed partial class EntriesViewModel : ObservableObject, IDisposable
{
    private RecycledEntryId? _undo;

    internal EntriesViewModel(AppVaultSession session, ClipboardCountdown clipboard, TimeProvider? clock = null, TableState? table = null)
    {
        ArgumentNullException.ThrowIfNull(session);
        ArgumentNullException.ThrowIfNull(clipboard);
        Session = session;
        Clipboard = clipboard;
        Clock = clock ?? TimeProvider.System;
        Activity = new EntryActivity(Clock);
        Table = table ?? TableStates.NewItems();
        Table.OrderChanged += Refresh;
        Refresh();
    }

    internal AppVaultSession Session { get; }
    internal ClipboardCountdown Clipboard { get; }
    internal TimeProvider Clock { get; }
    internal EntryActivity Activity { get; }

    /// <summary>The items table's order; the window's own where the shell made this screen.</summary>
    internal TableState Table { get; }

    /// <summary>The file dialogs the chosen item's attachments ask for; set by the shell.</summary>
    internal IVaultFilePicker? Picker { get; set; }

    /// <summary>Told once the rows are read again after the vault's items changed; the shell counts its places again.</summary>
    internal Action? ItemsChanged { get; init; }

    /// <summary>The generator options every Generate Password dialog of this screen starts from and hands back.</summary>
    internal GeneratorViewModel GeneratorChoices { get; } = new();

    /// <summary>The templates a new item starts from.</summary>
    internal IReadOnlyList<TemplateChoice> Templates => TemplateChoice.All;

    /// <summary>The choices of the sort menu.</summary>
    internal IReadOnlyList<TableColumn> SortOptions => Table.Columns;

    [ObservableProperty]
    internal partial string Search { get; set; } = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ListEmptyNote), nameof(ListEmptyOffersClearSearch), nameof(IsEmpty))]
    internal partial IReadOnlyList<EntryRow> Rows { get; private set; } = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(DeleteCommand), nameof(DuplicateCommand))]
    internal partial EntryRow? Selected { get; set; }

    [ObservableProperty]
    internal partial EntryDetailViewModel? Detail { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    internal partial string? Error { get; set; }

    internal bool HasError => Error is not null;

    internal bool IsEmpty => Rows.Count == 0;

    internal bool ListEmptyOffersClearSearch => IsEmpty && Search.Trim().Length > 0;

    internal string ListEmptyNote => ListEmptyOffersClearSearch ? $"Nothing matches “{Search.Trim()}”." : "No items yet.";

    /// <summary>The template the new-item sheet is filling, while it is open.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAdding))]
    [NotifyCanExecuteChangedFor(nameof(CreateCommand))]
    internal partial TemplateChoice? Adding { get; private set; }

    internal bool IsAdding => Adding is not null;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CreateCommand))]
    internal partial string NewTitle { get; set; } = string.Empty;

    [ObservableProperty]
    internal partial string NewUsername { get; set; } = string.Empty;

    internal bool CanUndo => _undo is not null;

    partial void OnSearchChanged(string value) => Refresh();

    partial void OnSelectedChanged(EntryRow? value)
    {
        Detail?.Dispose();
        Detail = value is null ? null : new EntryDetailViewModel(this, value.Name);
    }

    /// <summary>The tags of every item, by its path, read once for a listing.</summary>
    internal static Dictionary<string, IReadOnlyList<string>> TagsByName(Vault vault)
    {
        ArgumentNullException.ThrowIfNull(vault);
        var tags = new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal);
        foreach (var entry in vault.ReadEntries())
            tags[entry.Path] = vault.Tags(EntryName.Of(entry)) ?? [];
        return tags;
    }

    /// <summary>Reads the rows again from the vault, keeping the chosen item chosen.</summary>
    internal void Refresh()
    {
        if (Session.Unlocked is not { } vault)
        {
            Rows = [];
            return;
        }
        var query = Search.Trim();
        var entries = vault.ReadEntries().Where(entry => !ReservedGroups.IsReserved(entry.GroupPath)).ToList();
        var tags = TagsByName(vault);
        var rows = new List<EntryRow>();
        foreach (var entry in entries)
        {
            var held = tags.GetValueOrDefault(entry.Path) ?? [];
            var matched = Matches(entry, held, query);
            if (query.Length > 0 && matched == MatchedFields.None)
                continue;
            var name = EntryName.Of(entry);
            var times = vault.ReadTimes(name);
            var row = new EntryRow(entry.Title, entry.GroupPath, matched)
            {
                Uuid = entry.Uuid ?? string.Empty,
                Vault = Session,
                Username = entry.Username,
                Url = entry.Url,
                Kind = EntryKinds.Of(entry, held),
                Tags = query.Length > 0 && matched.HasFlag(MatchedFields.Tag)
                    ? [.. held.Where(tag => tag.Contains(query, StringComparison.OrdinalIgnoreCase))] : held,
                IsFavorite = held.Contains(FavoriteTag, StringComparer.Ordinal),
                Modified = times?.Modified,
                ChangedText = times is null ? string.Empty : UseText.Changed(times.Modified),
            };
            row.Apply(Activity, Clock.GetUtcNow());
            rows.Add(row);
        }
        // Read before the rows change: the list drops its selection with its rows, and says so.
        var chosen = Selected;
        Rows = [.. TableSorting.Sorted(rows, Table.Order, (row, column) => column switch
        {
            TableStates.Title => new SortValue(row.Title),
            TableStates.Username => new SortValue(row.Username),
            TableStates.Url => new SortValue(row.Url),
            TableStates.LastUsed => SortValue.At(row.LastUsedTicks),
            _ => SortValue.At(row.ModifiedTicks),
        }, (left, right) => TableSorting.CompareText(left.Title, right.Title))];
        Selected = chosen is null ? null : Rows.FirstOrDefault(row => row.Uuid == chosen.Uuid);
    }

    /// <summary>Reads the rows again after the vault's items changed, here or elsewhere, and tells <see cref="ItemsChanged"/>.</summary>
    internal void RefreshChanged()
    {
        Refresh();
        ItemsChanged?.Invoke();
    }

    /// <summary>The tag that stars an item.</summary>
    internal const string FavoriteTag = "Favorite";

    private static MatchedFields Matches(VaultEntry entry, IReadOnlyList<string> tags, string query)
    {
        if (query.Length == 0)
            return MatchedFields.None;
        var found = MatchedFields.None;
        if (entry.Title.Contains(query, StringComparison.OrdinalIgnoreCase)) found |= MatchedFields.Title;
        if (entry.GroupPath.Contains(query, StringComparison.OrdinalIgnoreCase)) found |= MatchedFields.GroupPath;
        if (entry.Username.Contains(query, StringComparison.OrdinalIgnoreCase)) found |= MatchedFields.Username;
        if (entry.Url.Contains(query, StringComparison.OrdinalIgnoreCase)) found |= MatchedFields.Url;
        if (tags.Any(tag => tag.Contains(query, StringComparison.OrdinalIgnoreCase))) found |= MatchedFields.Tag;
        return found;
    }

    /// <summary>Chooses the first row, as Enter in the search box does.</summary>
    internal void ChooseFirstMatch() => Selected = Rows.Count > 0 ? Rows[0] : null;

    /// <summary>Moves the choice <paramref name="by"/> rows up (negative) or down.</summary>
    internal void MoveChoice(int by)
    {
        if (Rows.Count == 0)
            return;
        var at = Selected is { } chosen ? Rows.ToList().FindIndex(row => row.Uuid == chosen.Uuid) : -1;
        Selected = Rows[Math.Clamp(at + by, 0, Rows.Count - 1)];
    }

    [RelayCommand]
    private void ClearSearch() => Search = string.Empty;

    [RelayCommand]
    private void SortBy(TableColumn column) => Table.Press(column.Key);

    /// <summary>Opens the new-item sheet on a login.</summary>
    [RelayCommand]
    private void BeginAdd() => BeginAddOfKind(ItemTemplate.Login);

    [RelayCommand]
    private void BeginAddOfKind(ItemTemplate template) => ChooseTemplate(TemplateChoice.Of(template));

    /// <summary>Opens the new-item sheet on <paramref name="choice"/>; none (File › New item from template) opens it on a login, its templates offered above.</summary>
    [RelayCommand]
    private void ChooseTemplate(TemplateChoice? choice)
    {
        Adding = choice ?? TemplateChoice.Of(ItemTemplate.Login);
        NewTitle = string.Empty;
        NewUsername = string.Empty;
        Error = null;
    }

    [RelayCommand]
    private void CancelAdd() => Adding = null;

    private bool CanCreate() => IsAdding && NewTitle.Trim().Length > 0;

    [RelayCommand(CanExecute = nameof(CanCreate))]
    private void Create()
    {
        if (Adding is { } choice && Add(choice.Template, NewTitle, NewUsername) is not null)
            Adding = null;
    }

    /// <summary>Adds an item from <paramref name="template"/>, chooses it and returns its name; null, with Error said, when refused.</summary>
    internal EntryName? Add(ItemTemplate template, string title, string username = "", string password = "", string url = "")
    {
        var choice = TemplateChoice.Of(template);
        var entry = new VaultEntry
        {
            Title = (title ?? string.Empty).Trim(),
            Username = username ?? string.Empty,
            Password = password ?? string.Empty,
            Url = url ?? string.Empty,
            Kind = choice.Kind,
        };
        if (entry.Title.Length == 0)
        {
            Error = "An item needs a title.";
            return null;
        }
        if (!Vault.IsCreatable(EntryName.Of(entry), out var reason))
        {
            Error = reason;
            return null;
        }
        IReadOnlyList<FieldWrite> fields = [.. choice.CustomFields.Select(preset => new FieldWrite(preset.Name, string.Empty, preset.IsProtected))];
        IReadOnlyList<string> tags = choice.Tag is { } tag ? [tag] : [];
        var result = Session.Write(vault =>
        {
            if (vault.Find(EntryName.Of(entry)) is not null)
                return false;
            vault.CreateEntry(entry, fields, tags);
            return true;
        }, created => created);
        if (result.Outcome != WriteOutcome.Saved)
        {
            Error = result.Value || result.Outcome != WriteOutcome.NothingToSave
                ? result.Problem("add it again") : $"“{entry.Title}” is already there; give this one another title.";
            return null;
        }
        Error = null;
        RefreshChanged();
        Selected = Rows.FirstOrDefault(row => row.GroupPath == entry.GroupPath && row.Title == entry.Title);
        return Selected?.Name ?? EntryName.Of(entry);
    }

    private bool HasSelection() => Selected is not null;

    /// <summary>Adds a copy of the chosen item, its fields and tags, titled "… copy".</summary>
    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void Duplicate()
    {
        if (Selected is not { } row || Session.Unlocked is not { } vault || vault.Find(row.Name) is not { } entry)
            return;
        var title = entry.Title + " copy";
        for (var n = 2; vault.Find(new EntryName(entry.GroupPath, title)) is not null; n++)
            title = $"{entry.Title} copy {n}";
        var copy = entry with { Title = title, Uuid = null };
        var fields = (vault.Fields(row.Name) ?? []).Where(field => !field.IsReadOnly)
            .Select(field => new FieldWrite(field.Name, field.Value, field.IsProtected)).ToList();
        var tags = vault.Tags(row.Name) ?? [];
        var result = Session.Write(v => { v.CreateEntry(copy, fields, tags); return true; }, done => done);
        Error = result.Problem("duplicate it again");
        RefreshChanged();
        Selected = Rows.FirstOrDefault(r => r.GroupPath == copy.GroupPath && r.Title == copy.Title);
    }

    /// <summary>Moves the chosen item to the trash; Undo brings it back.</summary>
    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void Delete()
    {
        if (Selected is not { } row)
            return;
        RecycledEntryId recycled = default;
        var result = Session.Write(vault => vault.RemoveEntry(row.Name, out recycled), outcome => outcome != DeletionOutcome.NothingMatched);
        Error = result.Problem("delete it again");
        _undo = result.Outcome == WriteOutcome.Saved && result.Value == DeletionOutcome.Recycled ? recycled : null;
        OnPropertyChanged(nameof(CanUndo));
        UndoCommand.NotifyCanExecuteChanged();
        Selected = null;
        RefreshChanged();
    }

    /// <summary>Brings the item last deleted back from the trash.</summary>
    [RelayCommand(CanExecute = nameof(CanUndo))]
    private void Undo()
    {
        if (_undo is not { } recycled)
            return;
        _undo = null;
        var result = Session.Write(vault => vault.EntryNameOf(recycled.Uuid) is { } trashed ? vault.RestoreEntry(trashed) : RestoreOutcome.NothingMatched,
            outcome => outcome is RestoreOutcome.Restored or RestoreOutcome.RestoredToRoot);
        Error = result.Outcome == WriteOutcome.NothingToSave ? "That item couldn't be brought back; look for it in the trash." : result.Problem("undo again");
        OnPropertyChanged(nameof(CanUndo));
        UndoCommand.NotifyCanExecuteChanged();
        RefreshChanged();
        Selected = Rows.FirstOrDefault(row => row.Uuid == recycled.Uuid);
    }

    public void Dispose()
    {
        Table.OrderChanged -= Refresh;
        Detail?.Dispose();
        Detail = null;
    }
}
