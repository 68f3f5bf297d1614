// The Environments screen through the app's own view models over an unlocked vault: a new project
// with its dev stage, a second stage, a variable typed in, listed and removed; a pasted .env
// previewed and written, a repeated or malformed key refused; the stages compared; a stage copied
// as .env, as references and as its run command, and exported; a folder linked, scanned and its
// .env moved in (git's ignore check for real); a .env file imported into a stage; a stage and the
// project renamed and deleted; a malformed project tag found and fixed; the page's writes and a
// terminal's allowed edit followed by the shell's sidebar counts (and the edit by the open page); and
// the screen's view built from its pieces showing the project in its list, and its delete question
// with its buttons inside the window.
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Qualelia.App.Clipboard;
using Qualelia.App.Navigation;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.App.Views;
using Qualelia.Core;
using Qualelia.Core.Editing;
using Qualelia.Core.Internal;
using Qualelia.Core.Ipc;
using Qualelia.Core.Projects;
using Qualelia.Core.Tokens;

namespace Qualelia.Tests;

/// <summary>
/// Each test starts with a vault freshly created through the app session and a clipboard countdown
/// over a test clipboard, so anything copied can be read back from _board.
/// </summary>
public sealed class EnvScreenTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("qualelia-envscreen-").FullName;
    /// <summary>
    /// Created and unlocked in the constructor. The tests reach the vault through _session.Unlocked
    /// when they bypass the pages.
    /// </summary>
    private readonly AppVaultSession _session;
    private readonly ClipboardCountdown _clipboard;
    /// <summary>
    /// The clipboard's contents end up here. The copy tests read them back and the paste tests fill
    /// it through _clipboard.
    /// </summary>
    private readonly TestClipboard _board = new();

    public EnvScreenTests()
    {
        TestKeyDerivation.Cheap = true;
        _session = new AppVaultSession(Path.Combine(_dir, "home"));
        // The password is given twice, as in creation with confirmation. The vault lives in _dir,
        // so it is removed with the folder.
        var created = _session.Create(Path.Combine(_dir, "v.kdbx"), "correct horse", "correct horse", null, out var failure);
        Assert.True(created == VaultCreationOutcome.Created, failure);
        _clipboard = new ClipboardCountdown(_board, TimeProvider.System);
    }

    /// <summary>
    /// The clipboard and the session are disposed before the folder that holds the vault file is
    /// deleted.
    /// </summary>
    public void Dispose()
    {
        _clipboard.Dispose();
        _session.Dispose();
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Goes through the page's own steps: open the form, type the name, create. An empty error
    /// confirms that the project was made, and the project is left open for the caller.
    /// </summary>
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
        // A new project starts with a single stage, dev.
        Assert.Equal(["dev"], project.Environments.Select(stage => stage.Name));

        project.BeginAddProfileCommand.Execute(null);
        // Typed as Prod, the stage is listed as prod and becomes the selected stage.
        project.NewProfileName = "Prod";
        project.AddProfileCommand.Execute(null);
        Assert.Equal(["dev", "prod"], project.Environments.Select(stage => stage.Name));
        Assert.Equal("prod", project.SelectedProfile);

        // The lower-case name is stored in upper case as API_URL.
        project.Paste.NewName = "api_url";
        // The value is typed character by character through the editor rather than assigned.
        foreach (var c in "https://example.org") project.Paste.NewValue.Type(c);
        project.Paste.SaveNewCommand.Execute(null);
        var variable = Assert.Single(project.Variables);
        Assert.Equal("API_URL", variable.Key);

        variable.RemoveCommand.Execute(null);
        Assert.Empty(project.Variables);
    }

    /// <summary>
    /// Creates the project through the page but writes dev's variables through the Core store.
    /// Refresh is called because that write did not go through the page.
    /// </summary>
    private EnvProjectViewModel Project(string name, string text)
    {
        var project = NewProject(name).OpenProject!;
        var store = new EnvStore(_session.Unlocked!);
        // Only the plan's write part is applied. The refusal text becomes the assertion message.
        Assert.True(store.TryApply(EnvImport.PlanText(store, name, "dev", text.AsSpan()).Write, out var refused), refused);
        project.Refresh();
        return project;
    }

    [Fact]
    public async Task PastedDotEnvIsPreviewedThenWritten()
    {
        var project = NewProject("web").OpenProject!;
        // TOKEN carries an inline comment, which is the reason a note about TOKEN is expected.
        await _clipboard.CopyPlainAsync("API_URL=https://example.org\nTOKEN=abc # old\n", "test");
        // Pasting reads from the clipboard and only previews; no variable exists until Confirm.
        await project.Paste.PasteCommand.ExecuteAsync(null);
        Assert.True(project.Paste.IsPreviewing);
        Assert.Equal(["API_URL", "TOKEN"], project.Paste.Rows.Select(row => row.Key));
        Assert.Contains("TOKEN", project.Paste.Notes);
        Assert.Empty(project.Variables);

        project.Paste.ConfirmCommand.Execute(null);
        Assert.Equal(["API_URL", "TOKEN"], project.Variables.Select(variable => variable.Key));
    }

    [Fact]
    public async Task RepeatedAndMalformedKeysAreRefusedWithTheirMessage()
    {
        var project = NewProject("web").OpenProject!;
        // A_KEY is given twice and 9BAD starts with a digit. The refused rows come in text order:
        // the repeat first, then the bad name.
        await _clipboard.CopyPlainAsync("A_KEY=1\nA_KEY=2\n9BAD=x\n", "test");
        await project.Paste.PasteCommand.ExecuteAsync(null);
        var refused = project.Paste.Rows.Where(row => row.IsRefused).ToList();
        Assert.Equal(2, refused.Count);
        Assert.Contains("given again", refused[0].Change);
        Assert.Contains("not a variable name", refused[1].Change);
    }

    [Fact]
    public void TwoStagesAreComparedKeyByKey()
    {
        var project = Project("web", "API_URL=http://localhost\nSHARED=same\n");
        var store = new EnvStore(_session.Unlocked!);
        // Prod gets only SHARED, with the same value as dev, so API_URL is the one key prod lacks.
        Assert.True(store.TryApply(store.Plan("web", "prod", [new EnvVariable("SHARED", "same")], null), out _));
        project.Refresh();

        Assert.Equal(["dev", "prod"], project.Columns.Select(column => column.Name));
        // Column 1 is prod, and it lacks one key: API_URL.
        Assert.Equal(1, project.Columns[1].MissingCount);
        var apiUrl = project.Keys.Single(row => row.Key == "API_URL");
        Assert.True(apiUrl.Cells.Single(cell => cell.Profile == "prod").IsMissing);
        // SHARED's selected cell lists prod as holding the same value.
        Assert.Equal(["prod"], project.Keys.Single(row => row.Key == "SHARED").Selected.SameValueAs);
    }

    [Fact]
    public async Task StageIsCopiedAsDotEnvReferencesAndRunCommandAndExported()
    {
        var project = Project("web", "API_URL=http://localhost\n");
        await project.Copy.CopyDotEnvCommand.ExecuteAsync(null);
        // Trimmed because the copied .env text may end with a line break.
        Assert.Equal("API_URL=http://localhost", (await _board.GetTextAsync())!.Trim());
        await project.Copy.CopyReferencesCommand.ExecuteAsync(null);
        Assert.Contains("API_URL=kp://env/web/dev/API_URL", await _board.GetTextAsync());
        await project.Copy.CopyRunCommandCommand.ExecuteAsync(null);
        // The run command names the stage with -p and the project, and puts the program after --.
        Assert.Contains("-p dev web -- npm start", await _board.GetTextAsync());

        var file = Path.Combine(_dir, ".env.qualelia");
        // Export writes references, not values, as the file check below shows.
        project.Copy.ExportReferences(file);
        Assert.Contains("API_URL=kp://env/web/dev/API_URL", File.ReadAllText(file));
    }

    [Fact]
    public void LinkedFolderIsScannedAndItsDotEnvMovedIn()
    {
        var folder = Directory.CreateDirectory(Path.Combine(_dir, "app")).FullName;
        // A real git repository is made so that the folder step can ask git whether .env is
        // ignored. The command is given 30 s.
        new Qualelia.Core.Processes.SystemProcessRunner().Run("git", ["init", "-q", folder], null, System.Text.Encoding.UTF8, TimeSpan.FromSeconds(30));
        File.WriteAllText(Path.Combine(folder, ".env"), "API_URL=https://example.org\n");
        var project = NewProject("web").OpenProject!;

        project.Folder.SetUpCommand.Execute(null);
        project.Folder.Directory = folder;
        project.Folder.SaveCommand.Execute(null);
        // The move is offered because the linked folder holds a .env file.
        Assert.True(project.Folder.OffersMove);
        project.Folder.BeginMoveCommand.Execute(null);
        // After the move, the variable is in the vault, .env is gone, .gitignore names .env, and a
        // .env.qualelia file is left in the folder.
        project.Folder.ConfirmMoveCommand.Execute(null);

        Assert.Equal(["API_URL"], project.Variables.Select(variable => variable.Key));
        Assert.False(File.Exists(Path.Combine(folder, ".env")));
        Assert.Contains(".env", File.ReadAllText(Path.Combine(folder, ".gitignore")));
        Assert.True(File.Exists(Path.Combine(folder, ".env.qualelia")));
    }

    [Fact]
    public void DotEnvFileIsImportedIntoAStage()
    {
        var file = Path.Combine(_dir, ".env.staging");
        File.WriteAllText(file, "API_URL=https://staging.example.org\n");
        var project = NewProject("web").OpenProject!;

        project.Folder.ReviewFile(file);
        // Choosing the new-stage label itself is not a stage name, so import must stay disabled
        // until a real name is given.
        project.Folder.ReviewStage = Qualelia.App.Resources.Strings.NewStageLabel;
        Assert.False(project.Folder.ImportKeepCommand.CanExecute(null));
        project.Folder.ReviewStage = "staging";
        // Importing keeps the source file, as the last assertion checks.
        project.Folder.ImportKeepCommand.Execute(null);

        Assert.Equal(["dev", "staging"], project.Environments.Select(stage => stage.Name));
        Assert.Equal("https://staging.example.org", EnvResolution.List(_session.Unlocked!, "web", "staging").Variables.Single().Value);
        Assert.True(File.Exists(file));
    }

    [Fact]
    public void StageAndProjectAreRenamedAndDeleted()
    {
        var sets = NewProject("web");
        var project = sets.OpenProject!;
        project.BeginAddProfileCommand.Execute(null);
        project.NewProfileName = "prod";
        project.AddProfileCommand.Execute(null);

        // Rename is nullable on a column; the null-forgiving operator assumes prod's column offers
        // it.
        project.Columns.Single(column => column.Name == "prod").Rename!.Execute(null);
        project.StageNameText = "live";
        project.CommitStageRenameCommand.Execute(null);
        Assert.Equal(["dev", "live"], project.Environments.Select(stage => stage.Name));
        // A stage is deleted by taking its items out of it.
        foreach (var member in project.Members) member.Remove.Execute(null);
        Assert.Equal(["dev"], project.Environments.Select(stage => stage.Name));

        project.BeginRenameCommand.Execute(null);
        project.NameEditorText = "site";
        project.CommitRenameCommand.Execute(null);
        // The open project reflects the new name without the page being reopened.
        Assert.Equal("site", sets.OpenProject!.Name);
        sets.OpenProject.BeginDeleteCommand.Execute(null);
        sets.OpenProject.DeleteCommand.Execute(null);
        // Deleting the project leaves no project in the vault and none listed on the page.
        Assert.Empty(ProjectCatalog.Read(_session.Unlocked!).Projects);
        Assert.Empty(sets.FilteredEnvironments);
    }

    [Fact]
    public void ARefusedRenameKeepsTheProjectsFolder()
    {
        var project = NewProject("web").OpenProject!;
        project.Folder.SetUpCommand.Execute(null);
        project.Folder.Directory = Directory.CreateDirectory(Path.Combine(_dir, "app")).FullName;
        project.Folder.SaveCommand.Execute(null);

        project.BeginRenameCommand.Execute(null);
        // The name is refused. The checks below show the project still answers to web and keeps
        // its linked folder.
        project.NameEditorText = "bad name!";
        project.CommitRenameCommand.Execute(null);
        // A fresh view model for web reads the folder mapping from the vault again instead of
        // relying on the open page's state.
        Assert.NotNull(new EnvProjectViewModel(_session, _clipboard, "web", _ => { }, () => { }).Folder.Mapping);
    }

    [Fact]
    public void AnItemToAddIsNeverOneOfQualeliasOwnRecords()
    {
        var project = NewProject("web").OpenProject!;
        // Minting a scoped token writes qualelia's own record into the vault. That record must not
        // be offered as an item to add.
        _session.Write(vault => ScopedTokens.Mint(vault, "ci", "read:web/dev/*", TimeSpan.FromDays(7), TimeProvider.System, out _), _ => true);
        project.Environments[0].AddEntry.Execute(null);
        Assert.DoesNotContain(project.Candidates, candidate => ReservedGroups.IsReserved(candidate.Entry.GroupPath));
    }

    [Fact]
    public void MalformedProjectTagIsFoundAndFixed()
    {
        // The tag names the project and stage in capitals. After the fix, the catalog lists the
        // project as web.
        _session.Write(vault => { vault.CreateEntry(new VaultEntry { Title = "Db", GroupPath = "Servers" }, [], ["env:Web:DEV"]); return true; }, changed => changed);
        var sets = new EnvSetsViewModel(_session, _clipboard);
        var problem = Assert.Single(sets.MalformedTags);
        Assert.True(problem.HasFix);

        // The fix takes two steps: choose the change, then confirm it on the page.
        problem.Change.Execute(null);
        sets.ConfirmTagFixCommand.Execute(null);
        Assert.Empty(sets.MalformedTags);
        Assert.Equal(["web"], ProjectCatalog.Read(_session.Unlocked!).Projects.Select(project => project.Name));
    }

    /// <summary>The shell as the app joins it over the vault set, showing the Environments page with a new project "web".</summary>
    private ShellViewModel ShellWithProject(OpenVaults vaults)
    {
        // RunJobs lets the work queued by Serve run before the page is switched. The project is
        // then created without opening the form first.
        var shell = new ShellViewModel(_session);
        shell.Serve(vaults);
        Dispatcher.UIThread.RunJobs();
        shell.Current = Destinations.Of(DestinationKind.EnvSets);
        var sets = (EnvSetsViewModel)shell.Content!;
        sets.NewProjectName = "web";
        sets.CreateProjectCommand.Execute(null);
        return shell;
    }

    /// <summary>
    /// Sidebar counts are strings, which is why the assertions compare text.
    /// </summary>
    private static string Count(ShellViewModel shell, ItemPlace place) => shell.SidebarRows.OfType<PlaceRow>().Single(row => row.Place == place).Count;

    [Fact]
    public async Task ThePagesWritesAreCountedInTheSidebarAtOnce()
    {
        var counts = await Headless.Run(() =>
        {
            using var vaults = VaultSetTests.Vaults(_session);
            using var shell = ShellWithProject(vaults);
            var sets = (EnvSetsViewModel)shell.Content!;
            // After the project is made, both Environments and All show 1. Adding prod brings All
            // to 2, giving ((1,1),2) below.
            var afterProject = (Count(shell, ItemPlace.Environments), Count(shell, ItemPlace.All));
            sets.OpenProject!.BeginAddProfileCommand.Execute(null);
            sets.OpenProject.NewProfileName = "prod";
            sets.OpenProject.AddProfileCommand.Execute(null);
            return (afterProject, Count(shell, ItemPlace.All));
        });
        Assert.Equal((("1", "1"), "2"), counts);
    }

    [Fact]
    public async Task AnAllowedTerminalEditShowsOnTheOpenPageAndInTheCounts()
    {
        var shown = await Headless.RunAsync(async () =>
        {
            // Made before the vault set so that the factory hands back this same channel to
            // answer.
            var channel = new WindowApprovalChannel();
            using var vaults = VaultSetTests.Vaults(_session, () => channel);
            using var shell = ShellWithProject(vaults);
            var sets = (EnvSetsViewModel)shell.Content!;
            var authority = vaults.InView.Authority;
            // Waits up to 200 × 50 ms, about 10 s, for the authority to serve.
            for (var i = 0; i < 200 && authority.Status is not AuthorityStatus.Serving; i++)
                await Task.Delay(50);
            // The terminal's side runs off the UI thread, as its process would; the edit window is allowed.
            var sending = Task.Run(async () =>
            {
                await using var client = await ApproverClient.TryConnectAsync(((AuthorityStatus.Serving)authority.Status).Address, TimeSpan.FromSeconds(5), CancellationToken.None);
                // The attach reply's session must be passed on with the edit request.
                var attached = await client!.AttachAsync(new AttachRequest(string.Empty) { Client = new AttachClient("test", "1", "tester") }, CancellationToken.None);
                // Sets TERM_SET to 1 in web's prod stage. Prod does not exist yet, so the edit
                // adds the page's second stage.
                return await client.ExchangeAsync(new EditRequest(new EnvSetKey("web", "prod", "TERM_SET", string.Empty, NewSecret.Of("1"))) { Session = attached!.Session }, CancellationToken.None);
            });
            await PromptTests.AnswerAsync(channel, model => model.AllowOnceCommand.Execute(null));
            await sending;
            // Waits up to 100 × 50 ms, about 5 s, for the open page to pick up the change made
            // from outside.
            for (var i = 0; i < 100 && sets.OpenProject!.Environments.Count < 2; i++)
                await Task.Delay(50);
            // Stages on the page, the sidebar's All count, and the shell's item rows; expected (2,
            // "2", 2).
            return (sets.OpenProject!.Environments.Count, Count(shell, ItemPlace.All), shell.Items.Rows.Count);
        });
        Assert.Equal((2, "2", 2), shown);
    }

    [Fact]
    public async Task ScreenListsTheProject()
    {
        var sets = NewProject("api");
        var names = await OnScreen(sets, 900, window => window.GetVisualDescendants().OfType<TextBlock>().Select(text => text.Text).ToList());
        Assert.Contains("api", names);
    }

    /// <summary>Shows the screen over <paramref name="sets"/> in a window <paramref name="width"/> wide and reads it.</summary>
    private static Task<T> OnScreen<T>(EnvSetsViewModel sets, int width, Func<Window, T> read) => Headless.Run(() =>
    {
        // The window is shown, read and closed inside the headless run so that layout and reading
        // happen on the UI thread.
        var window = new Window { Content = new EnvSetsView { DataContext = sets }, Width = width, Height = 600 };
        window.Show();
        var seen = read(window);
        window.Close();
        return seen;
    });

    [Fact]
    public async Task AddVariableFromTheMenuPutsTheKeyboardInTheNameBox()
    {
        var sets = NewProject("api");
        var focused = await OnScreen(sets, 900, window =>
        {
            sets.OpenProject!.Paste.FocusCommand.Execute(null);
            // Focus is moved through queued UI work, so the jobs are run before the focused
            // element is read.
            Dispatcher.UIThread.RunJobs();
            // The name box is recognised by its watermark, API_KEY.
            return (window.FocusManager?.GetFocusedElement() as TextBox)?.Watermark;
        });
        Assert.Equal("API_KEY", focused);
    }

    [Fact]
    public async Task ProjectDeleteQuestionKeepsItsButtonInTheWindow()
    {
        var sets = NewProject("api");
        // The question is opened before the window is shown, so its buttons are laid out with the
        // page.
        sets.OpenProject!.BeginDeleteCommand.Execute(null);
        var (right, width) = await OnScreen(sets, 800, window =>
        {
            // Exactly one visible button may carry the danger class; Single fails otherwise.
            var delete = window.GetVisualDescendants().OfType<Button>().Single(button => button.Classes.Contains("danger") && button.IsEffectivelyVisible);
            // Translates the button's top-right corner into window coordinates, giving the x where
            // the button ends.
            return (Avalonia.VisualExtensions.TranslatePoint(delete, new Avalonia.Point(delete.Bounds.Width, 0), window)!.Value.X, window.Width);
        });
        Assert.True(right <= width, $"Delete ends at {right} in a {width} window");
    }
}
