// The Environments screen through the app's own view models over an unlocked vault: a new project
// with its dev stage, a second stage, a variable listed and removed; and the screen's view built
// from its pieces showing the project in its list.
using Avalonia.Controls;
using Avalonia.VisualTree;
using Qualelia.App.Clipboard;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.App.Views;
using Qualelia.Core;
using Qualelia.Core.Internal;

namespace Qualelia.Tests;

public sealed class EnvScreenTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("qualelia-envscreen-").FullName;
    private readonly AppVaultSession _session;
    private readonly ClipboardCountdown _clipboard;

    public EnvScreenTests()
    {
        TestKeyDerivation.Cheap = true;
        _session = new AppVaultSession(Path.Combine(_dir, "home"));
        var created = _session.Create(Path.Combine(_dir, "v.kdbx"), "correct horse", "correct horse", null, out var failure);
        Assert.True(created == VaultCreationOutcome.Created, failure);
        _clipboard = new ClipboardCountdown(new Board(), TimeProvider.System);
    }

    public void Dispose()
    {
        _clipboard.Dispose();
        _session.Dispose();
        Directory.Delete(_dir, true);
    }

    private EnvSetsViewModel NewProject(string name)
    {
        var sets = new EnvSetsViewModel(_session, _clipboard);
        sets.NewProjectCommand.Execute(null);
        sets.NewProjectName = name;
        sets.CreateProjectCommand.Execute(null);
        Assert.Equal("", sets.NewProjectError);
        return sets;
    }

    [Fact]
    public void ProjectGetsStagesAndVariables()
    {
        var sets = NewProject("web");
        var project = sets.OpenProject!;
        Assert.Equal("web", project.Name);
        Assert.Equal(["dev"], project.Environments.Select(stage => stage.Name));

        project.BeginAddProfileCommand.Execute(null);
        project.NewProfileName = "prod";
        project.AddProfileCommand.Execute(null);
        Assert.Equal(["dev", "prod"], project.Environments.Select(stage => stage.Name));
        Assert.Equal("prod", project.SelectedProfile);

        var store = new EnvStore(_session.Unlocked!);
        Assert.True(store.TryApply(store.Plan("web", "prod", [new EnvVariable("API_URL", "https://example.org")], null), out _));
        project.Refresh();
        var variable = Assert.Single(project.Variables);
        Assert.Equal("API_URL", variable.Key);

        variable.RemoveCommand.Execute(null);
        Assert.Empty(project.Variables);
    }

    [Fact]
    public async Task ScreenListsTheProject()
    {
        var sets = NewProject("api");
        var names = await Headless.Run(() =>
        {
            var window = new Window { Content = new EnvSetsView { DataContext = sets }, Width = 900, Height = 600 };
            window.Show();
            var shown = window.GetVisualDescendants().OfType<TextBlock>().Select(text => text.Text).ToList();
            window.Close();
            return shown;
        });
        Assert.Contains("api", names);
    }

    private sealed class Board : IAppClipboard
    {
        private string? _text;
        public Task SetTextAsync(string text) { _text = text; return Task.CompletedTask; }
        public Task<string?> GetTextAsync() => Task.FromResult(_text);
        public Task ClearAsync() { _text = null; return Task.CompletedTask; }
    }
}
