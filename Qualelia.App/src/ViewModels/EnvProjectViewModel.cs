/*
 * One project open on the Environments screen: its stages in catalog order, the stage chosen, that
 * stage's variables and items, the copy, paste and folder pieces working on it, and adding a stage,
 * renaming and deleting the project through the Core's previews.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.App.Session;
using Qualelia.Core;
using Qualelia.Core.Processes;
using Qualelia.Core.Projects;

namespace Qualelia.App.ViewModels;

/// <summary>The open project.</summary>
internal sealed partial class EnvProjectViewModel : ObservableObject
{
    /// <summary>
    /// All reads and writes go through this session. When it has no unlocked vault, `Refresh` and
    /// `BeginAddEntry` return early and the lists keep their previous contents.
    /// </summary>
    private readonly AppVaultSession _session;
    private readonly ClipboardCountdown _clipboard;
    private readonly Action<string?> _report;
    /// <summary>
    /// Called after writes that change stages, tags or names, so the owner can reread its own list.
    /// Removing one variable in `Remove` only refreshes this view and does not call it.
    /// </summary>
    private readonly Action _changed;

    /// <summary>
    /// The copy, paste and folder pieces read `SelectedProfile` through lambdas, so they always see
    /// the stage chosen at the time of use rather than at construction. Paste and folder results
    /// refresh this view and then notify the owner. Copy's directory comes from the folder mapping,
    /// or empty when there is none.
    /// </summary>
    internal EnvProjectViewModel(AppVaultSession session, ClipboardCountdown clipboard, string name, Action<string?> report, Action changed, IVaultFilePicker? picker = null)
    {
        _session = session;
        _clipboard = clipboard;
        _report = report;
        _changed = changed;
        Name = name;
        Copy = new EnvCopyMenu(session, clipboard, name, () => SelectedProfile, () => Folder?.Mapping?.Directory ?? string.Empty, () => null, picker, report, (text, _) => report(text));
        Paste = new EnvPasteViewModel(session, clipboard, name, () => SelectedProfile, text => report(text), (text, _) => report(text), () => { Refresh(); _changed(); });
        Folder = new ProjectFolderViewModel(session, name, picker, report, (text, _) => report(text), KeysOf, () => { Refresh(); _changed(); })
        {
            // The folder piece gets a process runner and a way to read the chosen stage.
            Git = new SystemProcessRunner(),
            SelectedStage = () => SelectedProfile,
        };
        // Filled here so the stages, variables, members and compare grid are ready before the view
        // first reads them.
        Refresh();
    }

    internal string Name { get; }

    /// <summary>Raised with the new name once the project is renamed, so the list can keep it open.</summary>
    internal event EventHandler<string>? Renamed;

    internal EnvCopyMenu Copy { get; }

    internal EnvPasteViewModel Paste { get; }

    internal ProjectFolderViewModel Folder { get; }

    [ObservableProperty]
    internal partial IReadOnlyList<EnvEnvironmentEntries> Environments { get; private set; } = [];

    /// <summary>While an item is being tagged into the chosen stage: the vault's items not in it yet.</summary>
    [ObservableProperty]
    internal partial IReadOnlyList<EnvEntryCandidate> Candidates { get; private set; } = [];

    [ObservableProperty]
    internal partial EnvEntryCandidate? Candidate { get; set; }

    [ObservableProperty]
    internal partial bool IsAddingEntry { get; private set; }

    /// <summary>
    /// Starts as "dev". `Refresh` switches it to the first stage when the project has stages and
    /// none has this name. Any change calls `Refresh` through `OnSelectedProfileChanged`.
    /// </summary>
    [ObservableProperty]
    internal partial string SelectedProfile { get; set; } = "dev";

    [ObservableProperty]
    internal partial IReadOnlyList<EnvVariableRow> Variables { get; private set; } = [];

    [ObservableProperty]
    internal partial IReadOnlyList<EnvMemberRow> Members { get; private set; } = [];

    /// <summary>The stages side by side: one column per stage, one row per key (the compare).</summary>
    [ObservableProperty]
    internal partial IReadOnlyList<EnvProfileColumn> Columns { get; private set; } = [];

    [ObservableProperty]
    internal partial IReadOnlyList<EnvKeyRow> Keys { get; private set; } = [];

    /// <summary>The stage whose name is being edited, or null.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsRenamingStage))]
    internal partial string? RenamingStage { get; private set; }

    internal bool IsRenamingStage => RenamingStage is not null;

    [ObservableProperty]
    internal partial string StageNameText { get; set; } = string.Empty;

    [ObservableProperty]
    internal partial bool IsAddingProfile { get; private set; }

    [ObservableProperty]
    internal partial string NewProfileName { get; set; } = string.Empty;

    [ObservableProperty]
    internal partial bool IsRenaming { get; private set; }

    [ObservableProperty]
    internal partial string NameEditorText { get; set; } = string.Empty;

    /// <summary>
    /// Incremented on every `BeginRename`, so the view sees a change even when `IsRenaming` was
    /// already true.
    /// </summary>
    [ObservableProperty]
    internal partial int RenameFocusRequests { get; private set; }

    [ObservableProperty]
    internal partial bool IsConfirmingDelete { get; private set; }

    /// <summary>Reads the stages, and the chosen stage's variables and items, again.</summary>
    internal void Refresh()
    {
        if (_session.Unlocked is not { } vault) return;
        // The project is matched by name with `==`. An unknown name gives no stages. Each stage
        // gets its own command that starts tagging an item into that stage.
        Environments = [.. (ProjectCatalog.Read(vault).Projects.FirstOrDefault(project => project.Name == Name)?.Environments ?? [])
            .Select(stage => new EnvEnvironmentEntries(stage.Name, stage.Members, new RelayCommand(() => BeginAddEntry(stage.Name))))];
        // Assigning here reenters `Refresh` through `OnSelectedProfileChanged`, and the inner call
        // finishes first. For example, stages ["prod", "test"] with "dev" chosen switch the choice
        // to "prod". The outer call then continues with "prod".
        if (Environments.Count > 0 && Environments.All(stage => stage.Name != SelectedProfile)) SelectedProfile = Environments[0].Name;
        var listing = EnvResolution.List(vault, Name, SelectedProfile);
        // Each row's commands close over its own key and source: copy reads the value fresh, set
        // opens the paste editor, and remove deletes that source.
        Variables = [.. listing.Sources.Select(source => new EnvVariableRow(source.Key, source.Entry,
            new AsyncRelayCommand(() => CopyValue(source.Key)),
            new RelayCommand(() => Paste.BeginSet(source.Key)),
            new RelayCommand(() => Remove(source))))];
        Members = [.. (Environments.FirstOrDefault(stage => stage.Name == SelectedProfile)?.Members ?? [])
            .Select(entry => new EnvMemberRow(entry, new RelayCommand(() => Untag(entry))))];
        var matrix = EnvMatrix.Build(vault, Name, _session.Clock);
        Columns = [.. matrix.Profiles.Select(stage => new EnvProfileColumn(stage.Name, stage.IsProtected, stage.Name == SelectedProfile,
            new RelayCommand(() => SelectedProfile = stage.Name))
        {
            // Counts the keys whose cell for this stage is Missing. For example, 3 keys of which
            // the stage lacks 2 give 2.
            MissingCount = matrix.Rows.Count(row => row.Cells.Any(cell => cell.Profile == stage.Name && cell.State == EnvCellState.Missing)),
            IsRenaming = stage.Name == RenamingStage,
            Rename = new RelayCommand(() => BeginRenameStage(stage.Name)),
        })];
        // Left empty when the chosen stage is not a column of the matrix. Otherwise only the
        // chosen stage's cells get a variable row, the first one with the same key, and the other
        // cells get null.
        Keys = matrix.Profiles.All(stage => stage.Name != SelectedProfile) ? [] : [.. matrix.Rows.Select(row => new EnvKeyRow(row.Key,
            [.. row.Cells.Select(cell => EnvProfileCell.Of(cell, cell.Profile == SelectedProfile ? Variables.FirstOrDefault(variable => variable.Key == row.Key) : null))],
            SelectedProfile))];
        // The copy menu is handed the chosen stage's keys, then told that they changed.
        Copy.Refresh([.. Variables.Select(variable => variable.Key)]);
        Copy.Changed();
        Folder.Refresh([.. Environments.Select(stage => stage.Name)]);
    }

    /// <summary>Copies one variable's value, read at the moment of the copy.</summary>
    private Task CopyValue(string key) =>
        _session.Unlocked is { } vault && EnvResolution.List(vault, Name, SelectedProfile).Variables.FirstOrDefault(variable => variable.Key == key) is { } found
            ? _clipboard.CopyAsync(found.Value, key) : Task.CompletedTask;

    /// <summary>The keys a stage holds, for the folder's scan.</summary>
    private IReadOnlyList<string> KeysOf(string stage) =>
        _session.Unlocked is { } vault ? [.. EnvResolution.List(vault, Name, stage).Sources.Select(source => source.Key)] : [];

    private void BeginRenameStage(string stage)
    {
        // The text is set before the stage, so the editor opens already holding the old name.
        StageNameText = stage;
        RenamingStage = stage;
        // The column `IsRenaming` flags are computed only in `Refresh`, so it must run for the
        // editor to appear. Cancelling needs the same step.
        Refresh();
    }

    [RelayCommand]
    private void CancelStageRename()
    {
        RenamingStage = null;
        Refresh();
    }

    /// <summary>Renames the stage being edited: its items' tags and its home item, through the Core's preview.</summary>
    [RelayCommand]
    private void CommitStageRename()
    {
        if (RenamingStage is not { } stage) return;
        var renamed = EnvNameTyping.Stage(StageNameText.Trim());
        string? problem = null;
        // A refusal from the preview stops the write before anything is applied. Both the preview
        // and the apply step set `problem` from inside the lambda, and the returned flag becomes
        // `saved.Value`.
        var saved = _session.Write(vault =>
        {
            var rename = StageRename.Preview(vault, Name, stage, renamed);
            problem = rename.Refusal;
            return problem is null && rename.TryApply(vault, out problem);
        }, changed => changed);
        // A problem from the preview or the apply step takes precedence. Otherwise the write's own
        // outcome is reported with its retry phrase.
        _report(string.IsNullOrEmpty(problem) ? saved.Problem("rename it again") : problem);
        RenamingStage = null;
        // The folder mapping and the selection follow the new name only when there was no problem
        // and the write reported a change.
        if (string.IsNullOrEmpty(problem) && saved.Value)
        {
            Folder.RenameStage(stage, renamed);
            SelectedProfile = renamed;
        }

        Refresh();
        _changed();
    }

    partial void OnSelectedProfileChanged(string value) => Refresh();

    private void Remove(EnvSource source)
    {
        // The write counts as changed only when a field was actually removed. A refusal from the
        // store is reported before the write's own problem.
        var saved = _session.Write(vault => new EnvStore(vault).Remove(Name, SelectedProfile, source.Key, source.Entry), removal => removal.Outcome == EnvRemoveOutcome.FieldRemoved);
        _report(saved.Value.Refusal ?? saved.Problem("remove it again"));
        Refresh();
    }

    private void Untag(EntryName entry)
    {
        ProjectTag.TryFor(Name, SelectedProfile, out var tag, out _);
        // Only tags that read as members of this project and the chosen stage are removed. The
        // item itself stays, and an item with no tags is treated as having an empty list.
        var saved = _session.Write(vault => vault.RemoveTags(entry, [.. (vault.Tags(entry) ?? []).Where(held => ProjectTag.Read(held) is { Kind: ProjectTagKind.Member } read
            && read.Project == Name && read.Environment == SelectedProfile)]), changed => changed);
        _report(saved.Problem("take it out again"));
        Refresh();
        _changed();
    }

    /// <summary>Chooses <paramref name="stage"/> and offers the vault's items that are not in it.</summary>
    private void BeginAddEntry(string stage)
    {
        // Choosing the stage first triggers a `Refresh` when it differs, so `Members` belongs to
        // this stage before candidates are filtered against it.
        SelectedProfile = stage;
        if (_session.Unlocked is not { } vault) return;
        // Items in reserved groups and items already in the stage are left out.
        Candidates = [.. vault.ReadTags().Select(listed => listed.Name).Where(entry => !ReservedGroups.IsReserved(entry.GroupPath) && !Members.Any(member => member.Entry == entry))
            .Select(entry => new EnvEntryCandidate(entry, EntryNameSanitizer.Sanitize(entry.Title, EntryNameSanitizer.MaximumLength).Text))];
        // Cleared so that an earlier pick does not carry over into the new list.
        Candidate = null;
        IsAddingEntry = true;
    }

    /// <summary>Tags the chosen item into the chosen stage.</summary>
    [RelayCommand]
    private void AddEntry()
    {
        // The picker closes first, so it also closes when nothing was chosen or no tag could be
        // made for the stage.
        IsAddingEntry = false;
        if (Candidate is not { } chosen || !ProjectTag.TryFor(Name, SelectedProfile, out var tag, out _)) return;
        var saved = _session.Write(vault => vault.AddTag(chosen.Entry, tag), changed => changed);
        _report(saved.Problem("add it again"));
        Refresh();
        _changed();
    }

    [RelayCommand]
    private void CancelAddEntry() => IsAddingEntry = false;

    [RelayCommand]
    private void BeginAddProfile()
    {
        NewProfileName = string.Empty;
        IsAddingProfile = true;
    }

    /// <summary>Adds the stage: its home item, tagged.</summary>
    [RelayCommand]
    private void AddProfile()
    {
        var stage = EnvNameTyping.Stage(NewProfileName.Trim());
        // Both the tag and the stage name must be valid. On failure the reported text is the one
        // `TryFor` gave, and the editor stays open.
        if (!ProjectTag.TryFor(Name, stage, out var tag, out var problem) || !EnvProfileNames.IsValid(stage, out _))
        {
            _report(problem);
            return;
        }

        var home = EnvStore.HomeEntry(Name, stage);
        var saved = _session.Write(vault =>
        {
            // An existing home item only gains the tag. Otherwise a new one is created with just
            // its title, group and the tag.
            if (vault.Find(home) is not null) return vault.AddTag(home, tag);
            vault.CreateEntry(new VaultEntry { Title = home.Title, GroupPath = home.GroupPath }, [], [tag]);
            return true;
        }, changed => changed);
        _report(saved.Problem("add it again"));
        IsAddingProfile = false;
        // Setting the new stage triggers a `Refresh` when it differs, and the explicit call below
        // covers the case where it does not.
        SelectedProfile = stage;
        Refresh();
        _changed();
    }

    [RelayCommand]
    private void BeginRename()
    {
        NameEditorText = Name;
        IsRenaming = true;
        RenameFocusRequests++;
    }

    [RelayCommand]
    private void CancelRename() => IsRenaming = false;

    [RelayCommand]
    private void CommitRename()
    {
        // The new project name is only trimmed and is not passed through `EnvNameTyping`, unlike a
        // stage name.
        var renamed = NameEditorText.Trim();
        string? problem = null;
        var saved = _session.Write(vault =>
        {
            var rename = ProjectRename.Preview(vault, Name, renamed);
            problem = rename.Refusal;
            return problem is null && rename.TryApply(vault, out problem);
        }, changed => changed);
        _report(string.IsNullOrEmpty(problem) ? saved.Problem("rename it again") : problem);
        IsRenaming = false;
        // Counts as done only with no problem and a write that reported a change. Only then does
        // the folder mapping move and `Renamed` get raised.
        var done = string.IsNullOrEmpty(problem) && saved.Value;
        if (done) Folder.RenameMapping(renamed);
        // The owner is notified whether or not the rename succeeded. `Name` here keeps the old
        // value, and `Renamed` carries the new one.
        _changed();
        if (done) Renamed?.Invoke(this, renamed);
    }

    [RelayCommand]
    private void BeginDelete() => IsConfirmingDelete = true;

    [RelayCommand]
    private void CancelDelete() => IsConfirmingDelete = false;

    [RelayCommand]
    private void Delete()
    {
        string? problem = null;
        // The preview is applied directly, with no separate refusal check, so any problem comes
        // from `TryApply`.
        var saved = _session.Write(vault => ProjectDeletion.Preview(vault, Name).TryApply(vault, out problem), changed => changed);
        _report(string.IsNullOrEmpty(problem) ? saved.Problem("delete it again") : problem);
        IsConfirmingDelete = false;
        // The folder mapping is dropped only when the deletion succeeded and saved a change. The
        // owner is notified on the next line either way.
        if (string.IsNullOrEmpty(problem) && saved.Value) Folder.RemoveMapping();
        _changed();
    }
}
