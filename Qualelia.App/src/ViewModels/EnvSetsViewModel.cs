/*
 * The Environments screen: the vault's projects (from the Core's ProjectCatalog) filtered by the
 * search text, the project opened from the list, the items whose project tags do not read (with a
 * lower-case fix where one reads), and the form that starts a new project with its dev stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.App.Session;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>The projects screen.</summary>
internal sealed partial class EnvSetsViewModel : ObservableObject
{
    private readonly AppVaultSession _session;
    private readonly ClipboardCountdown _clipboard;
    private readonly IVaultFilePicker? _picker;
    private readonly Action<EntryName>? _openItem;
    private IReadOnlyList<EnvListRow> _all = [];

    /// <param name="picker">The file dialogs a project's .env import opens; none in a headless run.</param>
    /// <param name="openItem">Shows an item on the items page (a malformed tag's item).</param>
    internal EnvSetsViewModel(AppVaultSession session, ClipboardCountdown clipboard, IVaultFilePicker? picker = null, Action<EntryName>? openItem = null)
    {
        _openItem = openItem;
        _session = session;
        _clipboard = clipboard;
        _picker = picker;
        Refresh();
    }

    /// <summary>Told after the page's own writes; the shell counts its places again.</summary>
    internal Action? ItemsChanged { get; init; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowEmptyState), nameof(ShowNoEnvironmentMatches), nameof(EnvironmentCountLabel))]
    internal partial IReadOnlyList<EnvListRow> FilteredEnvironments { get; private set; } = [];

    [ObservableProperty]
    internal partial string EnvironmentSearch { get; set; } = string.Empty;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSelection)), NotifyCanExecuteChangedFor(nameof(ImportEnvCommand))]
    internal partial EnvListRow? SelectedEnvironment { get; set; }

    /// <summary>The row a menu acts on; picks it like a click.</summary>
    internal EnvListRow? SelectedRow { get => SelectedEnvironment; set => SelectedEnvironment = value; }

    [ObservableProperty]
    internal partial EnvProjectViewModel? SelectedProject { get; private set; }

    /// <summary>The project open in the detail pane.</summary>
    internal EnvProjectViewModel? OpenProject => SelectedProject;

    internal bool HasSelection => SelectedEnvironment is not null;

    internal bool ShowEmptyState => _all.Count == 0 && !IsAddingProject;

    internal bool ShowNoEnvironmentMatches => _all.Count > 0 && FilteredEnvironments.Count == 0;

    internal string EnvironmentCountLabel => _all.Count == 1 ? "1 project" : $"{_all.Count} projects";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasMalformedTags))]
    internal partial IReadOnlyList<EnvTagProblemRow> MalformedTags { get; private set; } = [];

    internal bool HasMalformedTags => MalformedTags.Count > 0;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasNotice))]
    internal partial string Notice { get; private set; } = string.Empty;

    internal bool HasNotice => Notice.Length > 0;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasEnvError))]
    internal partial string EnvError { get; private set; } = string.Empty;

    internal bool HasEnvError => EnvError.Length > 0;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowEmptyState))]
    internal partial bool IsAddingProject { get; private set; }

    [ObservableProperty]
    internal partial string NewProjectName { get; set; } = string.Empty;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasNewProjectError))]
    internal partial string NewProjectError { get; private set; } = string.Empty;

    internal bool HasNewProjectError => NewProjectError.Length > 0;

    /// <summary>Reads the projects and the unreadable tags again, keeping the open project open.</summary>
    internal void Refresh()
    {
        if (_session.Unlocked is not { } vault)
        {
            _all = [];
            MalformedTags = [];
            FilteredEnvironments = [];
            SelectedEnvironment = null;
            return;
        }

        // Read before the list is replaced: the list control lets go of a row that is no longer in it.
        var open = SelectedEnvironment?.Name;
        var catalog = ProjectCatalog.Read(vault);
        _all = [.. catalog.Projects.Select(project => new EnvListRow(project.Name,
            project.Environments.SelectMany(stage => stage.Members).Distinct().Count()))];
        MalformedTags = [.. catalog.Problems.Select(problem => new EnvTagProblemRow(problem,
            new RelayCommand(() => _openItem?.Invoke(problem.Entry)), new RelayCommand(() => BeginTagFix(problem))))];
        _refreshing = true;
        Filter();
        _refreshing = false;
        SelectedEnvironment = open is null ? null : _all.FirstOrDefault(row => row.Name == open);
        SelectedProject?.Refresh();
    }

    /// <summary>Reads the page again after one of its writes, and tells <see cref="ItemsChanged"/>.</summary>
    private void Changed()
    {
        Refresh();
        ItemsChanged?.Invoke();
    }

    partial void OnEnvironmentSearchChanged(string value) => Filter();

    /// <summary>While the list is replaced, the row it lets go of keeps its project open.</summary>
    private bool _refreshing;

    partial void OnSelectedEnvironmentChanged(EnvListRow? value) =>
        SelectedProject = value is null ? (_refreshing ? SelectedProject : null)
            : SelectedProject?.Name == value.Name ? SelectedProject
            : Opened(new EnvProjectViewModel(_session, _clipboard, value.Name, Report, Changed, _picker));

    private EnvProjectViewModel Opened(EnvProjectViewModel project)
    {
        project.Renamed += (_, name) => SelectedEnvironment = _all.FirstOrDefault(row => row.Name == name);
        return project;
    }

    private void Filter() =>
        FilteredEnvironments = [.. _all.Where(row => row.Name.Contains(EnvironmentSearch.Trim(), StringComparison.OrdinalIgnoreCase))];

    private void Report(string? message) => Notice = message ?? string.Empty;

    [RelayCommand]
    private void ClearSelection() => SelectedEnvironment = null;

    [RelayCommand]
    private void NewProject()
    {
        NewProjectName = string.Empty;
        NewProjectError = string.Empty;
        IsAddingProject = true;
    }

    [RelayCommand]
    private void CancelNewProject() => IsAddingProject = false;

    /// <summary>Starts the project with its dev stage: the stage's home item, tagged.</summary>
    [RelayCommand]
    private void CreateProject()
    {
        var name = NewProjectName.Trim();
        if (!EnvConvention.IsValidProject(name, out var reason))
        {
            NewProjectError = reason;
            return;
        }

        if (_all.Any(row => row.Name == name))
        {
            NewProjectError = $"There is already a project named {name}.";
            return;
        }

        ProjectTag.TryFor(name, "dev", out var tag, out _);
        var home = EnvStore.HomeEntry(name, "dev");
        var saved = _session.Write(vault =>
        {
            if (vault.Find(home) is not null) return vault.AddTag(home, tag);
            vault.CreateEntry(new VaultEntry { Title = home.Title, GroupPath = home.GroupPath }, [], [tag]);
            return true;
        }, changed => changed);
        if (saved.Problem("create it again") is { } problem)
        {
            NewProjectError = problem;
            return;
        }

        IsAddingProject = false;
        Changed();
        SelectedEnvironment = _all.FirstOrDefault(row => row.Name == name);
    }

    /// <summary>The tag being fixed, while its change is asked.</summary>
    private ProjectTagProblem? _fixing;

    [ObservableProperty]
    internal partial bool IsFixingTag { get; private set; }

    /// <summary>What the tag being fixed becomes.</summary>
    [ObservableProperty]
    internal partial IReadOnlyList<string> TagSuggestions { get; private set; } = [];

    private void BeginTagFix(ProjectTagProblem problem)
    {
        _fixing = problem;
        TagSuggestions = [problem.Tag + " → " + problem.Tag.ToLowerInvariant()];
        IsFixingTag = true;
    }

    [RelayCommand]
    private void CancelTagFix() => IsFixingTag = false;

    [RelayCommand]
    private void ConfirmTagFix()
    {
        IsFixingTag = false;
        if (_fixing is { } problem) FixTag(problem);
    }

    /// <summary>Import .env: the open project's file chooser.</summary>
    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void ImportEnv()
    {
        if (OpenProject?.Folder.ChooseFileCommand is { } choose && choose.CanExecute(null)) choose.Execute(null);
    }

    /// <summary>Puts the lower-case form of the problem's tag in its place.</summary>
    private void FixTag(ProjectTagProblem problem)
    {
        var fixedTag = problem.Tag.ToLowerInvariant();
        if (ProjectTag.Read(fixedTag).Kind != ProjectTagKind.Member) return;
        var saved = _session.Write(vault => vault.RemoveTags(problem.Entry, [problem.Tag]) && vault.AddTag(problem.Entry, fixedTag), changed => changed);
        Report(saved.Problem("change it again"));
        Changed();
    }
}
