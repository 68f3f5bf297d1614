/*
 * The item editor (the edit sheet's Edit): title, username, a replacement password, URL, notes,
 * custom field rows (EditedFieldRow, in EntryEditViewModel.FieldRow.cs) and tags, as opened from
 * the item. Save refuses an empty title and any field row with a name problem; otherwise it writes
 * what changed in one session write (rename, standard fields, field edits, tags) and closes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.App.Session;
using Qualelia.Core;
using Qualelia.Core.Totp;

namespace Qualelia.App.ViewModels;

/// <summary>The open editor of one item.</summary>
internal sealed partial class EntryEditViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// The item's detail pane, whose Name and Session Save uses and which is told the item's final
    /// name through Renamed once the write succeeds.
    /// </summary>
    private readonly EntryDetailViewModel _owner;
    /// <summary>
    /// The item as it was when opened. Save compares the title against it and builds the update
    /// from it with a with expression, so values this editor does not show are carried over
    /// unchanged.
    /// </summary>
    private readonly VaultEntry _opened;
    /// <summary>
    /// Tags at opening, the baseline Save compares the chips against to find which tags to remove
    /// and which to add.
    /// </summary>
    private readonly IReadOnlyList<string> _openedTags;
    private readonly ClipboardCountdown _clipboard;
    /// <summary>
    /// Called with false by Cancel and with true after a successful Save; the owner decides what
    /// closing means.
    /// </summary>
    private readonly Action<bool> _closed;

    internal EntryEditViewModel(EntryDetailViewModel owner, VaultEntry opened, IReadOnlyList<EntryField> fields,
        IReadOnlyList<string> tags, ClipboardCountdown clipboard, Action<bool> closed)
    {
        _owner = owner;
        _opened = opened;
        _openedTags = tags;
        _clipboard = clipboard;
        _closed = closed;
        Title = opened.Title;
        Username = opened.Username;
        Url = opened.Url;
        Notes = opened.Notes;
        ReplacementPassword = new SecretField(clipboard);
        foreach (var field in fields.Where(field => !TotpSpec.IsSourceField(field.Name)))
            Fields.Add(NewRow(field));
        // Only rows that came from the item have an OpenedName; OfType drops the null names of
        // rows added later, so this list is the baseline for finding removed fields.
        _openedFieldNames = [.. Fields.Select(row => row.OpenedName).OfType<string>()];
        foreach (var tag in tags)
            Tags.Add(new EntryTagChip(tag, chip => Tags.Remove(chip)));
    }

    internal bool IsOpen => true;

    /// <summary>The item's id, for the sheet's header.</summary>
    internal string? Id => _opened.Uuid;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TitleProblem), nameof(HasTitleProblem))]
    internal partial string Title { get; set; }

    [ObservableProperty] internal partial string Username { get; set; }
    [ObservableProperty] internal partial string Url { get; set; }
    [ObservableProperty] internal partial string Notes { get; set; }

    /// <summary>A new password, when one is typed or generated; empty keeps the stored one.</summary>
    internal SecretField ReplacementPassword { get; }

    internal ObservableCollection<EditedFieldRow> Fields { get; } = [];

    internal ObservableCollection<EntryTagChip> Tags { get; } = [];

    [ObservableProperty]
    internal partial string TagDraft { get; set; } = string.Empty;

    /// <summary>
    /// Trimming means a title of only spaces, such as "   ", counts as missing.
    /// </summary>
    internal string? TitleProblem => Title.Trim().Length == 0 ? "An item needs a title." : null;
    internal bool HasTitleProblem => TitleProblem is not null;

    /// <summary>Why the last Save did not save.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    internal partial string? Error { get; private set; }

    internal bool HasError => Error is not null;

    /// <summary>
    /// The removal callback takes the row out of Fields and disposes it, so a removed row's secret
    /// value is not left behind.
    /// </summary>
    private EditedFieldRow NewRow(EntryField? field) =>
        new(field, _clipboard, () => { }, row => { Fields.Remove(row); row.Dispose(); }, value => value.Generate(SecretRecipe.Default));

    /// <summary>Adds an empty custom field row and returns it.</summary>
    internal EditedFieldRow AddField()
    {
        var row = NewRow(null);
        Fields.Add(row);
        return row;
    }

    [RelayCommand]
    private void AddFieldRow() => AddField();

    /// <summary>The sheet's "Add field" button.</summary>
    internal IRelayCommand AddFieldCommand => AddFieldRowCommand;

    [RelayCommand]
    private void AddTag()
    {
        // Blank drafts and tags already shown (compared exactly, case included) are ignored, and
        // the draft is cleared in every case.
        var tag = TagDraft.Trim();
        if (tag.Length > 0 && !Tags.Any(chip => chip.Tag == tag))
            Tags.Add(new EntryTagChip(tag, chip => Tags.Remove(chip)));
        TagDraft = string.Empty;
    }

    [RelayCommand]
    private void GeneratePassword() => ReplacementPassword.Generate(SecretRecipe.Default);

    [RelayCommand]
    private void Cancel() => _closed(false);

    [RelayCommand]
    private void SaveEdits() => Save();

    /// <summary>The sheet's Save button.</summary>
    internal IRelayCommand SaveCommand => SaveEditsCommand;

    /// <summary>Saves the edits; false, with Error said, when they are refused or not saved.</summary>
    internal bool Save()
    {
        // The title is checked before the field rows, and only the first row with a name problem
        // is reported.
        if (TitleProblem is { } problem)
        {
            Error = problem;
            return false;
        }
        if (Fields.FirstOrDefault(row => row.HasNameProblem) is { } bad)
        {
            Error = bad.NameProblem;
            return false;
        }
        var title = Title.Trim();
        // Rows whose ToEdit gives null contribute no edit.
        var edits = Fields.Select(row => row.ToEdit()).OfType<FieldEdit>().ToList();
        // For example, if A and B were opened and the rows now carry A plus a new row, B is
        // removed.
        var removed = _openedFieldNames.Except(Fields.Select(row => row.OpenedName).OfType<string>(), StringComparer.Ordinal).ToList();
        // Null keeps the stored password, through the fallback in UpdateEntry below.
        var password = ReplacementPassword.Compose();
        var tags = Tags.Select(chip => chip.Tag).ToList();
        var name = _owner.Name;
        string? refusal = null;
        var result = _owner.Session.Write(vault =>
        {
            var at = name;
            // A rename happens only when the trimmed title differs. If it is refused, the lambda
            // sets refusal and returns false before making any other change.
            if (title != _opened.Title)
            {
                if (vault.RenameEntry(at, title, out var renamed) != OrganizeOutcome.Renamed || renamed is null)
                {
                    refusal = $"“{title}” can't be this item's title; another item may have it.";
                    return false;
                }
                at = renamed;
            }
            vault.UpdateEntry(at, _opened with { Title = title, Username = Username, Url = Url, Notes = Notes, Password = password ?? _opened.Password });
            // Removals run before field edits, so a new row that reuses a removed name is written
            // after the old field is gone.
            foreach (var field in removed)
                vault.RemoveField(at, field);
            foreach (var edit in edits)
            {
                // A renamed field's current value and protection are read before it is removed, so
                // a row that leaves them unset (null) keeps them under the new name.
                if (edit.From is { } from && from != edit.To)
                {
                    var held = vault.Fields(at)?.FirstOrDefault(field => field.Name == from);
                    vault.RemoveField(at, from);
                    vault.SetFields(at, [new FieldWrite(edit.To!, edit.Value ?? held?.Value ?? string.Empty, edit.Protect ?? held?.IsProtected)]);
                }
                else
                {
                    var held = vault.Fields(at)?.FirstOrDefault(field => field.Name == edit.To);
                    vault.SetFields(at, [new FieldWrite(edit.To!, edit.Value ?? held?.Value ?? string.Empty, edit.Protect)]);
                }
            }
            var gone = _openedTags.Except(tags, StringComparer.Ordinal).ToList();
            if (gone.Count > 0)
                vault.RemoveTags(at, gone);
            foreach (var tag in tags.Except(_openedTags, StringComparer.Ordinal))
                vault.AddTag(at, tag);
            // Renamed runs inside the write, after every step has used the possibly renamed name.
            _owner.Renamed(at);
            return true;
        }, saved => saved);
        // NothingToSave counts as success, so an editor with no changes still closes.
        if (refusal is not null || result.Outcome is not (WriteOutcome.Saved or WriteOutcome.NothingToSave))
        {
            Error = refusal ?? result.Problem("save it again");
            return false;
        }
        Error = null;
        _closed(true);
        return true;
    }

    /// <summary>
    /// Filled once in the constructor and never changed afterwards.
    /// </summary>
    private readonly List<string> _openedFieldNames;

    public void Dispose()
    {
        // Each row is disposed along with the replacement password.
        ReplacementPassword.Dispose();
        foreach (var row in Fields)
            row.Dispose();
    }
}
