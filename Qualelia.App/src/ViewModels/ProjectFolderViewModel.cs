/*
 * Links one project to a folder on disk for the current vault, and reviews importing that folder's
 * .env-format files into the vault. The constructor restores the saved mapping. Save validates the
 * typed folder and stage and writes them to the shared mappings file. Refresh scans the mapped
 * folder against the keys already in its stage. A review starts from BeginMove, a picked file or a
 * picked folder: Begin resets the file list and stage, setting ReviewStage calls Prepare, and
 * Review fills the rows, notes and warnings from the resulting FolderAdoption. ConfirmMove applies
 * the whole move and ImportKeep only imports; both write through the session, then CancelMove
 * closes the review and Refresh rescans, with problems going to the report callback and successes
 * to announce.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.Core;
using Qualelia.Core.Audit;
using Qualelia.Core.Processes;
using Qualelia.Core.Projects;

namespace Qualelia.App.ViewModels;

/// <summary>
/// The folder a project lives in: which one it is, and the controls to set it up.
///
/// <para>
/// Kept out of <c>MainWindowViewModel</c> on purpose, so the piece that talks to the folder
/// on disk lives here, has its own tests, and is one property on the window.
/// </para>
/// </summary>
internal sealed partial class ProjectFolderViewModel : ObservableObject
{
    /// <summary>
    /// Supplies the vault path that keys the mappings, the unlocked vault used to prepare reviews,
    /// the home folder holding the mappings file, and the Write call both import paths save
    /// through.
    /// </summary>
    private readonly AppVaultSession _session;
    private readonly string _project;
    /// <summary>
    /// When null, all four picker commands are disabled by their can-execute checks, and each
    /// picker method also returns early.
    /// </summary>
    private readonly IVaultFilePicker? _picker;
    private readonly Action<string?> _report;
    private readonly Action<string, ToastTone> _announce;
    /// <summary>
    /// Given a stage name, returns the keys already in that stage; Refresh hands them to the scan.
    /// The default returns an empty list, so every key in the folder's .env counts as missing from
    /// the stage.
    /// </summary>
    private readonly Func<string, IReadOnlyList<string>> _keysOf;
    private readonly Action _moved;

    /// <summary>
    /// Non-empty only on Linux, so HasHiddenFilesHint is true there and false elsewhere.
    /// </summary>
    internal string HiddenFilesHint { get; } = OperatingSystem.IsLinux() ? Strings.HiddenFilesLinux : string.Empty;

    /// <param name="project">The project this folder belongs to, already safe to show.</param>
    /// <param name="picker">Chooses the folder; null where the platform offers no dialog.</param>
    /// <param name="report">
    /// Shows a problem next to the Environments header, `null` to clear it. Choosing and
    /// saving a folder happen outside <c>WriteGuard</c>, so without this a failed write to
    /// the mappings file would say nothing, and someone who cancels the dialog would look
    /// at a bar that is still holding what they wrote before.
    /// </param>
    /// <param name="announce">
    /// Announces a status toast, by way of the window's <c>Report</c>.
    /// </param>
    /// <param name="moved">
    /// Asked for once a move has brought values in, so the list behind the sheet is no
    /// longer what is shown for this project. Does nothing when not given.
    /// </param>
    internal ProjectFolderViewModel(
        AppVaultSession session,
        string project,
        IVaultFilePicker? picker,
        Action<string?> report,
        Action<string, ToastTone> announce,
        Func<string, IReadOnlyList<string>>? keysOf = null,
        Action? moved = null)
    {
        // The picker, keysOf and moved arguments may be null; these four may not.
        ArgumentNullException.ThrowIfNull(session);
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(report);
        ArgumentNullException.ThrowIfNull(announce);

        _session = session;
        _project = project;
        _picker = picker;
        _report = report;
        _announce = announce;
        _keysOf = keysOf ?? (_ => []);
        // A static no-op, so callers that pass nothing can always invoke _moved without a null
        // check.
        _moved = moved ?? (static () => { });

        ChooseDirectoryCommand = new AsyncRelayCommand(ChooseDirectoryAsync, () => _picker is not null);
        ChooseFolderCommand = new AsyncRelayCommand(ChooseFolderAsync, () => _picker is not null);
        // BeginMove is re-evaluated when Scan or IsReviewingMove changes, and by hand in Dismiss,
        // because _dismissed is a plain field.
        BeginMoveCommand = new RelayCommand(BeginMove, () => OffersMove && !IsReviewingMove);
        // Moving needs a proposal with no Refusal, while ImportKeep only needs no ImportRefusal,
        // so a refused move can still be imported and kept. _adoption is a plain field, so Review
        // and CancelMove re-raise both checks.
        ConfirmMoveCommand = new RelayCommand(ConfirmMove, () => IsReviewingMove && _adoption is { Refusal: null });
        ImportKeepCommand = new RelayCommand(ImportKeep, () => IsReviewingMove && _adoption is { ImportRefusal: null });
        ChooseFileCommand = new AsyncRelayCommand(ChooseFileAsync, () => _picker is not null);
        ChooseFolderOfFileCommand = new AsyncRelayCommand(ChooseFolderOfFileAsync, () => _picker is not null);
        CancelMoveCommand = new RelayCommand(CancelMove, () => IsReviewingMove);

        // Restore whatever is set for this vault; an unreadable file is left alone.
        if (ProjectMappings.TryLoad(MappingsPath, out var mappings) && _session.VaultPath is { } vault)
        {
            // Looked up by vault path and project name. With no match, Directory stays empty and
            // Stage stays "dev". Scan stays null until the first Refresh, because the constructor
            // does not scan.
            var found = ProjectMappings.Find(mappings, vault, project);
            if (found is not null)
            {
                Mapping = found;
                Directory = found.Directory;
                Stage = found.Stage;
            }
        }
    }

    /// <summary>
    /// Handed to FolderAdoption.PrepareFile for each review. It is init-only, so it is set in the
    /// object initializer after the constructor has run, and may stay null.
    /// </summary>
    internal IProcessRunner? Git { get; init; }

    /// <summary>
    /// The folder being typed about, which may not be saved yet.
    /// </summary>
    [ObservableProperty] internal partial string Directory { get; set; } = string.Empty;

    /// <summary>
    /// Matches the "dev" default used everywhere a mapping has no stage.
    /// </summary>
    [ObservableProperty] internal partial string Stage { get; set; } = "dev";

    /// <summary>
    /// The project's stages, or <c>dev</c> when there is nothing imported yet.
    /// </summary>
    [ObservableProperty]
    internal partial IReadOnlyList<string> Stages { get; private set; } = ["dev"];

    /// <summary>
    /// ReviewStages is built from Stages, so its binding has to be told when Stages changes.
    /// </summary>
    partial void OnStagesChanged(IReadOnlyList<string> value) => OnPropertyChanged(nameof(ReviewStages));

    /// <summary>
    /// The stage the window has selected, used for a file whose name suggests none.
    /// </summary>
    internal Func<string> SelectedStage { get; init; } = static () => "dev";

    /// <summary>
    /// What is typed here that has not been saved, while the folder is being set up;
    /// null when there is nothing unsaved.
    /// </summary>
    internal string? UnsavedDraft =>
        IsSettingUp && (Directory.Trim() != (Mapping?.Directory ?? string.Empty) || Stage != (Mapping?.Stage ?? "dev"))
            ? "this environment's folder"
            : null;

    /// <summary>
    /// The folder on this computer, or nothing when there is none for this project.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsMapped))]
    [NotifyPropertyChangedFor(nameof(FolderLine))]
    [NotifyPropertyChangedFor(nameof(StageLine))]
    [NotifyPropertyChangedFor(nameof(FolderTip))]
    internal partial ProjectMapping? Mapping { get; private set; }

    internal bool IsMapped => Mapping is not null;

    /// <summary>The folder in full, or what to do about there being none.</summary>
    internal string FolderLine => Mapping is { } mapping
        ? Shown(Tilde(mapping.Directory))
        : Strings.NoFolderOnThisComputer;

    /// <summary>
    /// The profile whose values the folder holds. Empty when there is no folder,
    /// because there is nothing such a line could be about.
    /// </summary>
    internal string StageLine => Mapping is { } mapping
        ? EntryNameSanitizer.Sanitize(mapping.Stage).Text
        : string.Empty;

    /// <summary>
    /// The folder, then what it is used for.
    /// </summary>
    internal string FolderTip => Mapping is { } mapping
        ? Shown(mapping.Directory) + "\n" + UseText.FolderUsesStage(EntryNameSanitizer.Sanitize(mapping.Stage).Text)
        : Strings.ChooseTheFolderThisProjectLivesIn;

    /// <summary>
    /// True while the folder section is open for editing.
    /// </summary>
    [ObservableProperty] internal partial bool IsSettingUp { get; private set; }

    /// <summary>
    /// Puts the picked folder into Directory without saving, unlike ChooseFolderCommand.
    /// </summary>
    internal AsyncRelayCommand ChooseDirectoryCommand { get; }

    /// <summary>Picks the folder and sets it up in one step.</summary>
    internal AsyncRelayCommand ChooseFolderCommand { get; }

    /// <summary>
    /// What would be imported from this folder's <c>.env</c>, or null when there is none.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(BeginMoveCommand))]
    [NotifyPropertyChangedFor(nameof(OffersMove))]
    [NotifyPropertyChangedFor(nameof(BannerText))]
    internal partial FolderEnvScan? Scan { get; private set; }

    /// <summary>True while the scan offers something to bring in and it has not been dismissed.</summary>
    internal bool OffersMove => !_dismissed && Scan is { OffersMove: true };

    /// <summary>The bar's line: which <c>.env</c> there is, and which stage it is about.</summary>
    internal string BannerText => Scan is { } scan && Mapping is { } mapping
        ? UseText.FoundDotEnv(scan.NotInStage.Count, EntryNameSanitizer.Sanitize(mapping.Stage).Text)
        : string.Empty;

    /// <summary>
    /// True while the values are being checked before anything is written — the window
    /// replaces the folder line with that check, and the bar shows nothing but it.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(BeginMoveCommand))]
    [NotifyCanExecuteChangedFor(nameof(ConfirmMoveCommand))]
    [NotifyCanExecuteChangedFor(nameof(CancelMoveCommand))]
    [NotifyCanExecuteChangedFor(nameof(ImportKeepCommand))]
    internal partial bool IsReviewingMove { get; private set; }

    /// <summary>
    /// What the review is reviewing: the name of the file being imported.
    /// </summary>
    [ObservableProperty] internal partial string ReviewTitle { get; private set; } = string.Empty;

    /// <summary>
    /// Says why a file can be imported and kept but not brought in, when that is the
    /// case — so someone who sees the import button is not surprised to be stopped, and
    /// someone who does move is not surprised to find the file was kept.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMoveOnlyRefusal))]
    internal partial string MoveOnlyRefusal { get; private set; } = string.Empty;

    internal bool HasMoveOnlyRefusal => MoveOnlyRefusal.Length > 0;

    /// <summary>
    /// Chooses the <c>.env</c> file itself — for a file that is not named <c>.env</c>,
    /// which the folder picker will not offer.
    /// </summary>
    internal AsyncRelayCommand ChooseFileCommand { get; }

    /// <summary>
    /// Picks a folder and offers every candidate .env-format file in it for review.
    /// </summary>
    internal AsyncRelayCommand ChooseFolderOfFileCommand { get; }

    internal bool HasHiddenFilesHint => HiddenFilesHint.Length > 0;

    /// <summary>Imports the file's values and keeps the file where it is.</summary>
    internal RelayCommand ImportKeepCommand { get; }

    /// <summary>
    /// The plain-language outcomes being offered, by variable name.
    /// </summary>
    [ObservableProperty] internal partial IReadOnlyList<EnvPastePreviewRow> MoveRows { get; private set; } = [];

    /// <summary>
    /// What the import will do beyond the changes above — whether the reference file is
    /// written or left alone, and what git says about the files involved.
    /// </summary>
    [ObservableProperty] internal partial IReadOnlyList<string> MoveNotes { get; private set; } = [];

    /// <summary>
    /// Why nothing can be done, or empty when something can. Its own line, because a
    /// refusal is something to read and act on rather than a change to review.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMoveRefusal))]
    internal partial string MoveRefusal { get; private set; } = string.Empty;

    internal bool HasMoveRefusal => MoveRefusal.Length > 0;

    /// <summary>
    /// Shown every time the review appears, whatever was chosen and whether or not the move
    /// can proceed — deleting a file is the one write here that cannot be undone.
    /// </summary>
    internal const string OverwriteWarning =
        "Deleting removes the file but does not overwrite the disk blocks it used: on an SSD, "
        + "a copy-on-write file system or a volume with snapshots or backups, its contents can "
        + "outlive it. If these values may have leaked, rotate them.";

    /// <summary>
    /// Set by Review to OverwriteWarning, extended with the repository path when the file is inside
    /// git, and emptied by CancelMove.
    /// </summary>
    [ObservableProperty] internal partial string DeleteWarning { get; private set; } = string.Empty;

    /// <summary>
    /// Enabled only while the scan offers something, the bar is not dismissed, and no review is
    /// open.
    /// </summary>
    internal RelayCommand BeginMoveCommand { get; }

    /// <summary>Moves the values and keeps them apart from the repository from here on.</summary>
    internal RelayCommand ConfirmMoveCommand { get; }

    internal RelayCommand CancelMoveCommand { get; }

    /// <summary>
    /// One file for every vault, with entries keyed by vault path and project. Each change loads
    /// the whole file, edits one entry and saves it all, so other projects' entries survive.
    /// </summary>
    private string MappingsPath => QualeliaHome.ProjectsPath(_session.Home);

    /// <summary>
    /// Removes this project's mapping from the saved file. False when that could not be
    /// read or written, in which case the forgotten project keeps the link.
    /// </summary>
    internal bool RemoveMapping()
    {
        // With no vault or no mapping there is nothing stored to remove, so this counts as
        // success.
        if (_session.VaultPath is null || Mapping is null)
        {
            return true;
        }

        if (!ProjectMappings.TryLoad(MappingsPath, out var mappings))
        {
            return false;
        }

        // Save's result is returned, so false means the file on disk still holds the link.
        return ProjectMappings.Save(MappingsPath, ProjectMappings.Remove(mappings, _session.VaultPath, _project));
    }

    /// <summary>
    /// Points this project's mapping at its <paramref name="renamed"/> name. False — and
    /// nothing changed — when the file could not be read or written.
    /// </summary>
    internal bool RenameMapping(string renamed)
    {
        // Same early success as RemoveMapping when there is nothing saved to rename.
        if (_session.VaultPath is null || Mapping is null)
        {
            return true;
        }

        if (!ProjectMappings.TryLoad(MappingsPath, out var mappings))
        {
            return false;
        }

        return ProjectMappings.Save(MappingsPath, ProjectMappings.Rename(mappings, _session.VaultPath, _project, renamed));
    }

    /// <summary>
    /// Moves the mapping from the profile's current <paramref name="stage"/> to its
    /// <paramref name="renamed"/> one. False — and nothing changed — when the file could not
    /// be read or written, so the profile must not be renamed either. A mapping that is not
    /// on <paramref name="stage"/> is left untouched.
    /// </summary>
    internal bool RenameStage(string stage, string renamed)
    {
        // The stage comparison is ordinal, so "Dev" does not match a mapping on "dev", and that
        // mapping is left as it is.
        if (_session.VaultPath is null || Mapping is not { } mapping || !string.Equals(mapping.Stage, stage, StringComparison.Ordinal))
        {
            return true;
        }

        // A copy made with "with", so the in-memory Mapping stays as it was until the save
        // succeeds.
        var updated = mapping with { Stage = renamed };
        // Save runs only after a successful load. Either failure returns before anything in memory
        // changes.
        if (!ProjectMappings.TryLoad(MappingsPath, out var mappings) || !ProjectMappings.Save(MappingsPath, ProjectMappings.Put(mappings, updated)))
        {
            return false;
        }

        // Updated only once the file holds the new stage, keeping the shown mapping and the saved
        // one in step.
        Mapping = updated;
        Stage = renamed;
        return true;
    }

    /// <summary>
    /// The reference file the import would write — offered in the move review, because a
    /// file that is never written is not something anyone can open to check it exists.
    /// Null when there is no folder.
    /// </summary>
    internal string? ReferencePath => Mapping is { } mapping
        ? Path.Combine(mapping.Directory, ".env.qualelia")
        : null;

    /// <summary>A path as shown: the home directory shortened and control characters stripped.</summary>
    internal static string ShownPath(string path) => Shown(Tilde(path));

    /// <summary>
    /// Takes the project's stages and scans the mapped folder again.
    /// </summary>
    internal void Refresh(IReadOnlyList<string> stages)
    {
        // An empty list becomes ["dev"], so the stage choices are never empty. Setting Stages also
        // raises ReviewStages through OnStagesChanged.
        Stages = stages.Count > 0 ? stages : ["dev"];

        // The scan compares the folder's .env with the keys of the stage it maps to.
        Scan = Mapping is { } mapping && System.IO.Directory.Exists(mapping.Directory) && _session.IsUnlocked
            ? FolderEnvScan.Scan(mapping.Directory, _keysOf(mapping.Stage))
            : null;
    }

    /// <summary>Forgets the current vault's scan and drops any review in progress.</summary>
    internal void Forget()
    {
        // The review is dropped first, so no proposal prepared against the previous vault can
        // still be confirmed.
        CancelMove();
        Scan = null;
    }

    /// <summary>
    /// Starts editing from the saved values, which discards anything typed in an earlier session
    /// that was never saved.
    /// </summary>
    [RelayCommand]
    internal void SetUp()
    {
        Directory = Mapping?.Directory ?? string.Empty;
        Stage = Mapping?.Stage ?? "dev";
        IsSettingUp = true;
    }

    /// <summary>
    /// Hides the bar until the next successful Save clears it. Refresh leaves it set, so rescans of
    /// the same folder stay hidden.
    /// </summary>
    private bool _dismissed;

    [RelayCommand]
    private void Dismiss()
    {
        _dismissed = true;
        // OffersMove reads the plain _dismissed field, so its change and the command's can-execute
        // are raised by hand.
        OnPropertyChanged(nameof(OffersMove));
        BeginMoveCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand]
    private void CancelSetUp()
    {
        // Puts the saved values back and clears any reported problem, so an abandoned edit leaves
        // neither typed text nor an error behind.
        Directory = Mapping?.Directory ?? string.Empty;
        Stage = Mapping?.Stage ?? "dev";
        IsSettingUp = false;
        _report(null);
    }

    private async Task ChooseDirectoryAsync()
    {
        if (_picker is null)
        {
            return;
        }

        // ConfigureAwait(true) brings the continuation back to the captured context before it sets
        // an observable property.
        var chosen = await _picker.PickFolderAsync().ConfigureAwait(true);
        // Null when the dialog is cancelled, in which case the typed folder stays as it is.
        if (chosen is not null)
        {
            Directory = chosen;
        }
    }

    private async Task ChooseFolderAsync()
    {
        if (_picker is null)
        {
            return;
        }

        var chosen = await _picker.PickFolderAsync().ConfigureAwait(true);
        if (chosen is not null)
        {
            Directory = chosen;
            // Any typed stage is replaced by the saved one, or "dev". Save then checks and stores
            // everything and reports its own problems.
            Stage = Mapping?.Stage ?? "dev";
            Save();
        }
    }

    [RelayCommand]
    private void Save()
    {
        // No vault to key the mapping by, so there is nothing to store. The lock screen
        // is in front of this by the time it can happen, so say so rather than failing.
        if (_session.VaultPath is null)
        {
            _report("The vault is locked. Unlock it, then try again.");
            return;
        }

        // Every check and the stored mapping use the trimmed text, so leading or trailing spaces
        // never reach the file.
        var trimmed = Directory.Trim();
        // Checks the folder text before the disk is touched. The problem text it returns is shown
        // as it is.
        if (!ProjectMappings.IsUsable(trimmed, null, out var problem))
        {
            _report(problem);
            return;
        }

        // Checked after the text itself, so a malformed path is reported for its form rather than
        // as missing.
        if (!System.IO.Directory.Exists(trimmed))
        {
            _report("There is no folder at " + trimmed + ". Choose one that exists.");
            return;
        }

        if (!EnvProfileNames.IsValid(Stage, out var stageProblem))
        {
            _report(stageProblem);
            return;
        }

        // An unreadable file is reported and left alone: replacing its entries with
        // nothing would throw away the real mapping.
        if (!ProjectMappings.TryLoad(MappingsPath, out var mappings))
        {
            _report(MappingsPath + " could not be read, so it was left as it is. Fix or delete it, then save again.");
            return;
        }

        // An existing entry is copied with "with", keeping any other fields it carries. With no
        // entry, a new mapping is built and its null stage is at once replaced, for example by
        // "dev".
        var mapping = (ProjectMappings.Find(mappings, _session.VaultPath, _project)
                       ?? new ProjectMapping(_session.VaultPath, _project, trimmed, null))
            with { Directory = trimmed, Stage = Stage };

        // On a failed write nothing in memory changes, so the bar still shows the mapping that is
        // actually saved.
        if (!ProjectMappings.Save(MappingsPath, ProjectMappings.Put(mappings, mapping)))
        {
            _report(MappingsPath + " could not be written. Check that you can write to it, then save again.");
            return;
        }

        // Mapping is set before Refresh because the scan reads Mapping.Directory. _dismissed is
        // cleared so a new folder's .env is offered again, and CancelMove drops any review of the
        // old folder.
        Mapping = mapping;
        Directory = trimmed;
        IsSettingUp = false;
        _dismissed = false;
        CancelMove();
        Refresh(Stages);
        // Clears any earlier problem, since the save went through.
        _report(null);
    }

    /// <summary>Choose a <c>.env*</c> file, starting in the mapped folder when there is one.</summary>
    private async Task ChooseFileAsync()
    {
        if (_picker is null)
        {
            return;
        }

        // The dialog opens in the mapped folder when there is one, otherwise wherever the picker
        // starts.
        var chosen = await _picker.PickDotEnvAsync(Mapping?.Directory).ConfigureAwait(true);
        if (chosen is not null)
        {
            // The picker may hand back a folder as well as a file, so which one it is
            // is told here.
            if (System.IO.Directory.Exists(chosen))
            {
                BeginFolder(chosen);
            }
            else
            {
                ReviewFile(chosen);
            }
        }
    }

    /// <summary>Pick a folder and use the file you choose inside it, even under another name.</summary>
    private async Task ChooseFolderOfFileAsync()
    {
        if (_picker is null)
        {
            return;
        }

        // Like ChooseFileAsync, the dialog starts in the mapped folder when one is set.
        var chosen = await _picker.PickDotEnvFolderAsync(Mapping?.Directory).ConfigureAwait(true);
        if (chosen is not null)
        {
            BeginFolder(chosen);
        }
    }

    private void BeginFolder(string folder)
    {
        // Every .env-format file the scan recognises in the folder. An empty result is reported
        // instead of opening an empty review.
        var candidates = FolderEnvScan.Candidates(folder);
        if (candidates.Count == 0)
        {
            _report("There is no .env in " + Shown(folder) + ". Choose the folder that holds it, or the file itself.");
            return;
        }

        // No stage is asked for, so StageFor derives one from the first file's name.
        Begin(candidates, null);
    }

    /// <summary>
    /// Reviews one chosen <c>.env</c>-format file, whatever its name. Same entry point as
    /// <see cref="BeginFolder"/>, kept apart because the two say different things about
    /// why nothing can be done.
    /// </summary>
    internal void ReviewFile(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        // A single absolute path, so ReviewFileName and the review title work from a full path
        // whatever form the picker returned.
        Begin([Path.GetFullPath(path)], null);
    }

    /// <summary>
    /// The <c>.env</c>-format files that were found, when there is more than one. The stage
    /// and the review are for whichever <see cref="ReviewFileName"/> names.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(OffersFiles))]
    internal partial IReadOnlyList<string> ReviewFiles { get; private set; } = [];

    /// <summary>Two or more found, so which one the review is about can be chosen.</summary>
    internal bool OffersFiles => ReviewFiles.Count > 1;

    /// <summary>
    /// The file being reviewed, by name alone. A name rather than an index, because the
    /// list a selection would index into is rebuilt by <see cref="Begin"/> and the review
    /// resets to the first file every time it is.
    /// </summary>
    internal string? ReviewFileName
    {
        // Derived from _reviewed, so Begin raises it by hand after changing that field.
        get => _reviewed is null ? null : Path.GetFileName(_reviewed);
        set
        {
            if (value is null)
            {
                return;
            }

            // Matched by file name, ordinal, against the full paths from the last Begin. A name
            // not in that list, or the file already under review, changes nothing.
            var path = _files.FirstOrDefault(path => string.Equals(Path.GetFileName(path), value, StringComparison.Ordinal));
            if (path is null || path == _reviewed)
            {
                return;
            }

            // The new file's best stage is worked out from its own name and restarts any
            // choice made on the one before it, the same as starting the review afresh.
            _reviewed = path;
            // Assigning ReviewStage prepares a new proposal through its setter. For example,
            // switching to ".env.staging" sets "staging" when that name is valid.
            ReviewStage = StageFor(path, null);
        }
    }

    /// <summary>
    /// The full paths from the last Begin; _reviewed is always one of them or null.
    /// </summary>
    private IReadOnlyList<string> _files = [];
    private string? _reviewed;

    /// <summary>
    /// The stages the review can choose between: the project's existing ones, the one
    /// being reviewed when it is new, and the entry for naming another.
    /// </summary>
    internal IReadOnlyList<string> ReviewStages
    {
        get
        {
            var stages = new List<string>();
            // Union keeps the order of Stages and appends ReviewStage only when it is new. With
            // ["dev","prod"] and "staging" the result is dev, prod, staging and then the label;
            // with "dev" it is dev, prod and then the label.
            stages.AddRange(Stages.Union(ReviewStage is { } stage && stage != Strings.NewStageLabel
                ? new[] { stage }
                : Array.Empty<string>(), StringComparer.Ordinal));
            // Always last, and never added twice, because the Union above leaves the label out.
            stages.Add(Strings.NewStageLabel);
            return stages;
        }
    }

    private string _newReviewStage = string.Empty;

    /// <summary>
    /// The stage the folder computed from its file's name, or the one typed under
    /// <see cref="Strings.NewStageLabel"/> — which the move and discard targets read.
    /// </summary>
    internal string ReviewStage
    {
        // Returns null despite its type until Begin has run, because _reviewStage starts null.
        get => _reviewStage!;
        set
        {
            // SetProperty returns false for an unchanged value, so picking the same stage again
            // prepares nothing.
            if (value is null || !SetProperty(ref _reviewStage, value))
            {
                return;
            }

            // ReviewStages includes ReviewStage and IsNamingStage reads it, so both bindings need
            // refreshing.
            OnPropertyChanged(nameof(ReviewStages));
            OnPropertyChanged(nameof(IsNamingStage));
            if (!IsNamingStage)
            {
                // A real stage is prepared at once. Choosing the naming entry prepares only when
                // the typed name is already valid; otherwise the earlier proposal is withdrawn so
                // it cannot be confirmed.
                Prepare(value);
            }
            else
            {
                PrepareTyped();
            }
        }
    }

    /// <summary>True when someone has chosen to name a new stage themselves, rather than pick one.</summary>
    internal bool IsNamingStage => string.Equals(_reviewStage, Strings.NewStageLabel, StringComparison.Ordinal);

    /// <summary>
    /// What has been typed for a stage that does not exist yet. Validated as it is prepared
    /// with — typing into a box that says it is wrong says so immediately rather than at the
    /// moment someone tries to confirm the move.
    /// </summary>
    internal string NewReviewStage
    {
        get => _newReviewStage;
        set
        {
            // Typed text is normalised by EnvNameTyping.Stage before it is stored. A proposal is
            // prepared only while the naming entry is chosen and the name is valid.
            if (SetProperty(ref _newReviewStage, EnvNameTyping.Stage(value ?? string.Empty))
                && IsNamingStage)
            {
                PrepareTyped();
            }
        }
    }

    /// <summary>
    /// The proposal under review, or null when there is none. It gates both ConfirmMove and
    /// ImportKeep.
    /// </summary>
    private FolderAdoption? _adoption;

    /// <summary>
    /// A null stage means StageFor derives one from the file's name.
    /// </summary>
    private void Begin(IReadOnlyList<string> files, string? stage)
    {
        // Reading the file does not need the vault, but the import does — so a locked vault
        // is said now, while the person is still here, rather than after reviewing a move.
        if (_session.Unlocked is null)
        {
            _report("The vault is locked. Unlock it, then try again.");
            return;
        }

        // Every caller passes at least one file: BeginFolder checks the count, and ReviewFile and
        // BeginMove pass exactly one.
        _files = files;
        _reviewed = files[0];
        // OfType drops any null that GetFileName returns, so the list holds names only.
        ReviewFiles = files.Select(Path.GetFileName).OfType<string>().ToList();
        OnPropertyChanged(nameof(ReviewFileName));

        // The field is set directly, so clearing the typed name neither normalises nor prepares
        // anything.
        _newReviewStage = string.Empty;
        OnPropertyChanged(nameof(NewReviewStage));
        // Cleared so the next assignment always differs from the stored value. SetProperty then
        // fires and Prepare runs, even when the stage matches the previous review.
        _reviewStage = null!;
        ReviewStage = StageFor(files[0], stage);
    }

    /// <summary>
    /// The best stage for a file: what was asked for when it was, then the name's own parts,
    /// then the stage being looked at.
    /// </summary>
    private string StageFor(string path, string? asked)
    {
        if (asked is not null)
        {
            return asked;
        }

        var name = Path.GetFileName(path);
        // Takes everything after ".env.": ".env.staging" gives "staging", while ".env" and
        // "prod.env" give null and fall through to the selected stage.
        var derived = name.StartsWith(".env.", StringComparison.Ordinal)
            ? EnvNameTyping.Stage(name[(".env".Length + 1)..])
            : null;

        // .env.example and the other placeholder names hold no real values, so they do
        // not name a stage — the stage being looked at is used instead.
        if (derived is { Length: > 0 } && derived is not ("local" or "example" or "sample" or "template" or "defaults")
            && EnvProfileNames.IsValid(derived, out _))
        {
            // A production file goes to an existing prod stage rather than offering a
            // second name for it.
            return derived == "production" && Stages.Contains("prod", StringComparer.Ordinal) ? "prod" : derived;
        }

        // The stage chosen in the window, used when the name yields no usable stage.
        return SelectedStage();
    }

    private string? _reviewStage;

    private void Prepare(string stage)
    {
        // With the vault locked or no file chosen, nothing is prepared and any earlier proposal
        // stays.
        if (_session.Unlocked is not { } vault || _reviewed is null)
        {
            return;
        }

        // Git may be null; the proposal is built either way.
        Review(FolderAdoption.PrepareFile(vault, _reviewed, _project, stage, Git));
    }

    /// <summary>
    /// Prepares the typed stage name when it is valid; otherwise withdraws the earlier proposal so
    /// it cannot be confirmed for a stage other than the one shown.
    /// </summary>
    private void PrepareTyped()
    {
        if (EnvProfileNames.IsValid(_newReviewStage, out _))
        {
            Prepare(_newReviewStage);
            return;
        }

        _adoption = null;
        ConfirmMoveCommand.NotifyCanExecuteChanged();
        ImportKeepCommand.NotifyCanExecuteChanged();
    }

    private void Review(FolderAdoption adoption)
    {
        _adoption = adoption;

        // The same words can follow a folder or a file, so the title names the file
        // being reviewed.
        var name = Shown(Path.GetFileName(adoption.DotEnvPath));
        // Stripped of control characters before it is shown, like every file name here.
        ReviewTitle = UseText.ImportFile(name);

        // Empty when there is nothing to refuse, so the panel can leave its line out
        // rather than reserving an empty one.
        MoveRefusal = adoption.ImportRefusal is { } importRefusal
            ? EntryNameSanitizer.SanitizeProse(importRefusal).Text.TrimEnd('.') + ". Nothing was brought in."
            : string.Empty;

        // Present when the proposal itself is refused but the file can still be brought in
        // and kept — the review is meant to be worked with instead of only cancelled.
        MoveOnlyRefusal = adoption.ImportRefusal is null && adoption.Refusal is { } refusal
            ? EntryNameSanitizer.SanitizeProse(refusal).Text.TrimEnd('.') + ", so it can only be imported and kept."
            : string.Empty;
        // Each proposal row becomes a display row for this project.
        MoveRows = adoption.Rows.Select(row => EnvPastePreviewRow.Of(row, _project)).ToList();
        MoveNotes = NotesFor(adoption);

        // A file inside a repository also lives on in its history.
        DeleteWarning = adoption.Repository is { } repository
            ? OverwriteWarning + " It is inside the git repository at " + Shown(repository)
              + ", and deleting it does not remove it from git history."
            : OverwriteWarning;

        // Setting this raises the four command checks only when the value actually changes.
        // Re-preparing during an open review leaves it true, so Confirm and ImportKeep are
        // re-raised by hand for the new proposal.
        IsReviewingMove = true;
        ConfirmMoveCommand.NotifyCanExecuteChanged();
        ImportKeepCommand.NotifyCanExecuteChanged();
        // Clears any problem reported before this review.
        _report(null);
    }

    /// <summary>
    /// Reads the file's values into the profile and keeps it apart from the repository,
    /// without touching the folder's mapping or the file itself.
    /// </summary>
    private void ImportKeep()
    {
        // A refused import is never attempted, even if the command is invoked directly.
        if (_adoption is not { ImportRefusal: null } adoption)
        {
            return;
        }

        // The callback saves the edit through the session. Saved and NotSaved return null, meaning
        // no problem; any other outcome returns the problem text with "import it again" as the
        // next step.
        var result = adoption.ImportOnly(edit =>
        {
            var saved = _session.Write(edit, changed => changed);
            return saved.Outcome is WriteOutcome.Saved or WriteOutcome.NothingToSave
                ? null
                : saved.Problem("import it again");
        });

        // The name is captured for the toast, then the review closes whether or not the import
        // worked.
        var shown = Shown(Path.GetFileName(adoption.DotEnvPath));
        CancelMove();

        if (!result.Succeeded)
        {
            _report(Shown("Nothing was imported: " + result.Problem.TrimEnd('.') + "."));
            return;
        }

        // The list behind the sheet is told first, then the rescan compares the folder against the
        // keys that now exist.
        _moved();
        Refresh(Stages);
        _report(null);
        _announce(UseText.ImportedKeepingFile(shown), ToastTone.Success);
    }

    private static List<string> NotesFor(FolderAdoption adoption)
    {
        // When the import is refused, nothing would happen, so there is nothing to note.
        var notes = new List<string>();
        if (adoption.ImportRefusal is not null)
        {
            return notes;
        }

        // Whether the reference file is written or left as it is.
        notes.Add(adoption.WritesReferenceFile ? Strings.MoveWritesReferences : Strings.MoveKeepsReferences);
        // Notes follow a fixed order: reference file, ignore rule, tracked .env, ignored reference
        // file, git unreachable. For example, a repository with a tracked .env shows the reference
        // note, MoveIgnoresDotEnv and DotEnvIsTrackedByGit.
        if (adoption.Repository is not null)
        {
            notes.Add(Strings.MoveIgnoresDotEnv);
        }

        // Warnings is a set of flags, so each condition is tested and added on its own.
        if (adoption.Warnings.HasFlag(FolderAdoptionWarnings.DotEnvTracked))
        {
            notes.Add(Strings.DotEnvIsTrackedByGit);
        }

        if (adoption.Warnings.HasFlag(FolderAdoptionWarnings.ReferenceFileIgnored))
        {
            notes.Add(Strings.ReferenceFileIsIgnoredByGit);
        }

        if (adoption.Warnings.HasFlag(FolderAdoptionWarnings.GitUnchecked))
        {
            notes.Add(Strings.GitCouldNotBeAsked);
        }

        return notes;
    }

    /// <summary>Applies the reviewed move, or reports why nothing changed.</summary>
    private void ConfirmMove()
    {
        // A proposal that refuses the move is never applied, even if the command is invoked
        // directly.
        if (_adoption is not { Refusal: null } adoption)
        {
            return;
        }

        // Uses the same save callback as ImportKeep, with "move it again" as the retry wording.
        var result = adoption.Apply(edit =>
        {
            var saved = _session.Write(edit, changed => changed);
            return saved.Outcome is WriteOutcome.Saved or WriteOutcome.NothingToSave
                ? null
                : saved.Problem("move it again");
        }, deleteDotEnv: true);

        // The review closes before the result is looked at, so even a failed move leaves no stale
        // proposal to confirm.
        CancelMove();

        // A move that stopped part-way may still have brought values in, and the list
        // behind the sheet is still filtering by what it loaded first — so that is
        // refreshed too, as ImportKeep does.
        if (result.Done.Contains(FolderAdoptionStep.Vault))
        {
            _moved();
        }

        // Rescanned on both success and failure, since any completed step may have changed the
        // folder.
        Refresh(Stages);
        if (!result.Succeeded)
        {
            // The prefix names the step that stopped. For example, a failure on ReferenceFile
            // reads "The values are in qualelia, but .env.qualelia was not written:" followed by
            // the problem and a period.
            _report(Shown(Stopped(result.Failed) + " " + result.Problem.TrimEnd('.') + "."));
            return;
        }

        // Present tense, for the same reason the preview says what something is rather than
        // what it did to one: it stays true wherever it is read, however long after.
        _report(null);
        _announce(UseText.Converted(Shown(Path.GetFileName(adoption.DotEnvPath))), ToastTone.Success);
    }

    /// <summary>
    /// Resets only the proposal and its display. The file list, the chosen file and ReviewStage
    /// stay until the next Begin.
    /// </summary>
    private void CancelMove()
    {
        _adoption = null;
        MoveRows = [];
        MoveNotes = [];
        MoveRefusal = string.Empty;
        MoveOnlyRefusal = string.Empty;
        DeleteWarning = string.Empty;
        IsReviewingMove = false;
        // Raised by hand because IsReviewingMove may already be false, in which case its
        // attributes would raise nothing.
        ConfirmMoveCommand.NotifyCanExecuteChanged();
        ImportKeepCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Reviews the mapped folder's <c>.env</c> for the mapped stage. A project with no
    /// mapping has no folder to move from.
    /// </summary>
    private void BeginMove()
    {
        if (Mapping is not { } mapping)
        {
            return;
        }

        // Always the plain .env in the mapped folder, with the mapped stage asked for, so StageFor
        // returns that stage unchanged.
        Begin([Path.Combine(mapping.Directory, ".env")], mapping.Stage);
    }

    /// <summary>
    /// Any other step, and null, falls to the last line, which says every earlier step finished and
    /// only the file was kept.
    /// </summary>
    private static string Stopped(FolderAdoptionStep? step) => step switch
    {
        FolderAdoptionStep.Vault => "Nothing was moved:",
        FolderAdoptionStep.ReferenceFile => "The values are in qualelia, but .env.qualelia was not written:",
        FolderAdoptionStep.GitIgnore => "The values are in qualelia and .env.qualelia is written, but .gitignore was not changed:",
        _ => "Everything else is done, but .env was kept:",
    };

    /// <summary>Shortens the home directory at the start of a path to <c>~</c>.</summary>
    private static string Tilde(string directory)
    {
        // Can be empty when no profile folder is known, in which case paths are shown unshortened.
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // The separator check stops a sibling that merely shares the prefix from being shortened.
        // With home "/home/u", "/home/u/app" becomes "~/app" while "/home/u2" is left as it is.
        // The comparison is ordinal, so it is case-sensitive.
        return home.Length > 0 && (directory == home || directory.StartsWith(home + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            ? "~" + directory[home.Length..]
            : directory;
    }

    /// <summary>Strips control characters; every path shown here came from outside the window.</summary>
    private static string Shown(string text) => DisplayTextSanitizer.Sanitize(text).Text;
}
