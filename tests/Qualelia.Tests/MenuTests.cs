// The application menu as the main window joins it (AppCommands over the window's session and
// screens): File › Import from Another App opens the import view, File › New Project starts a
// project that the Project menu then acts on, File › Lock (Ctrl+L) locks the vault, About
// Qualelia opens the About window, File › Close window only hides the window while Settings keep Qualelia in the tray, View › Zoom In scales the main window's content,
// the quick search's Ctrl+Enter shows its item there, the window's layout and the items' order come back after a restart, and View › Reset List Order puts the items back newest first,
// and File › New item from template opens the new-item sheet.
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using Qualelia.App;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.App.Views;
using Qualelia.Core;
using Qualelia.Core.Internal;
using Qualelia.Core.Projects;

namespace Qualelia.Tests;

/// <summary>
/// Drives the app's menu commands against a real MainWindow in a headless Avalonia run, over a
/// vault that the constructor creates in a temp directory of its own. Open joins a window and a
/// ShellViewModel to that session the way the app does, and Command finds an entry by menu header
/// and entry header so a test can Run it or ask CanRun. Most tests close their window inside the
/// headless callback and return plain values, so the assertions run after the UI work is done.
/// InterfaceZoom is static, so tests that zoom reset it with ActualSize before returning, and later
/// tests start unzoomed.
/// </summary>
public sealed class MenuTests : IDisposable
{
    /// <summary>
    /// Holds both the session home and the vault file, so each test instance has its own vault;
    /// Dispose deletes it recursively.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("qualelia-menu-").FullName;
    private readonly AppVaultSession _session;

    public MenuTests()
    {
        // Set before Create so the vault made next uses it; it is set through the type, so it
        // stays set for every later test in the process.
        TestKeyDerivation.Cheap = true;
        _session = new AppVaultSession(Path.Combine(_dir, "home"));
        // A created vault leaves the session unlocked, which Open and the tests rely on, such as
        // the read of _session.Unlocked! after a project is made; failure becomes the assert
        // message if creation fails.
        var created = _session.Create(Path.Combine(_dir, "v.kdbx"), "correct horse", "correct horse", null, out var failure);
        Assert.True(created == VaultCreationOutcome.Created, failure);
    }

    public void Dispose()
    {
        // The session goes first because the vault file it opened lives in the directory deleted
        // next.
        _session.Dispose();
        Directory.Delete(_dir, true);
    }

    /// <summary>The main window joined as the app joins it, shown over the open vault.</summary>
    private (MainWindow Window, ShellViewModel Shell) Open(DesktopPreferences? preferences = null)
    {
        var window = new MainWindow();
        // Preferences stays null unless a test passes one; the tray and restart tests pass a
        // DesktopPreferences over the session home so settings have somewhere to live.
        var shell = new ShellViewModel(_session, window.OpenAnother) { Preferences = preferences };
        window.Join(_session, new UnlockViewModel(_session, window.Picker), shell);
        // Shown before returning so the visual tree exists for GetVisualDescendants and
        // FindControl in the tests.
        window.Show();
        return (window, shell);
    }

    /// <summary>
    /// Single throws when the menu or entry header matches no entry or several, so a renamed or
    /// duplicated entry fails the test at lookup; OfType keeps only AppCommand entries.
    /// </summary>
    private static AppCommand Command(MainWindow window, string menu, string header) =>
        window.Commands!.Menus.Single(group => group.Header == menu).Entries.OfType<AppCommand>().Single(command => command.Header == header);

    [Fact]
    public async Task ImportFromAnotherAppOpensTheImportView()
    {
        var (shown, file) = await Headless.Run(() =>
        {
            var (window, shell) = Open();
            // Replaces the file dialog with a fixed path to the sample export copied beside the
            // test binaries, so no picker opens.
            shell.ChooseImportFile = () => Task.FromResult<string?>(Path.Combine(AppContext.BaseDirectory, "Data", "bitwarden.json"));
            Command(window, Strings.FileMenu, AppCommands.ImportHeader).Run();
            // Forces a layout pass so the import view is in the visual tree before it is searched
            // for.
            window.UpdateLayout();
            var view = window.GetVisualDescendants().OfType<ExportImportView>().SingleOrDefault();
            // Read before Cancel, which ends the import and may clear Importing.
            var file = shell.Importing?.FileName;
            shell.Importing?.CancelCommand.Execute(null);
            window.Close();
            // IsEffectivelyVisible is true only when the view and all its ancestors are visible; a
            // missing view gives false.
            return (view?.IsEffectivelyVisible == true, file);
        });
        Assert.True(shown);
        Assert.Equal("bitwarden.json", file);
    }

    [Fact]
    public async Task NewProjectFromTheMenuCreatesAProjectTheProjectMenuActsOn()
    {
        var addsStage = await Headless.Run(() =>
        {
            var (window, shell) = Open();
            // Runs the command object directly instead of finding it by header.
            window.Commands!.NewProject.Run();
            // The cast fails the test if New Project did not put the project sets view in the
            // shell's content.
            var sets = (EnvSetsViewModel)shell.Content!;
            sets.NewProjectName = "web";
            sets.CreateProjectCommand.Execute(null);
            // Read before Close, while the new project is the one the Project menu acts on.
            var canAdd = Command(window, Strings.Project, Strings.AddStageLabel).CanRun();
            window.Close();
            return canAdd;
        });
        // Read from the vault after the run, so the project must have been written there and not
        // only held in the view model.
        Assert.Equal(["web"], ProjectCatalog.Read(_session.Unlocked!).Projects.Select(project => project.Name));
        Assert.True(addsStage);
    }

    [Fact]
    public async Task LockFromTheMenuLocksAndShowsTheUnlockScreen()
    {
        var (chord, unlocking) = await Headless.RunAsync(async () =>
        {
            var (window, _) = Open();
            var lockNow = Command(window, Strings.FileMenu, Strings.LockLabel);
            // True only if Ctrl+L maps, by ==, to the same command the File menu shows.
            var chord = window.Commands!.ForChord(Key.L, KeyModifiers.Control) == lockNow;
            lockNow.Run();
            // The lock reaches the screen asynchronously, so this polls up to 250 × 20 ms, about
            // five seconds, stopping as soon as the unlock view shows.
            for (var i = 0; i < 250 && window.Screen.Content is not UnlockView; i++)
                await Task.Delay(20);
            // Checked again so a timeout yields false rather than an exception.
            var unlocking = window.Screen.Content is UnlockView;
            window.Close();
            return (chord, unlocking);
        });
        Assert.True(chord);
        Assert.False(_session.IsUnlocked);
        Assert.True(unlocking);
    }

    [Fact]
    public async Task AboutQualeliaOpensTheAboutWindow()
    {
        var version = await Headless.RunAsync(async () =>
        {
            var (window, _) = Open();
            // About lives in AppMenu, not in Menus, so Command cannot find it.
            window.Commands!.AppMenu.OfType<AppCommand>().Single(command => command.Header == Strings.AboutQualelia).Run();
            // Same five-second poll, here until the main window owns another window.
            for (var i = 0; i < 250 && window.OwnedWindows.Count == 0; i++)
                await Task.Delay(20);
            var about = window.OwnedWindows.OfType<AboutWindow>().SingleOrDefault();
            // Null-conditionals turn a missing window or text block into a null version, which
            // then fails the equality check.
            var version = about?.FindControl<TextBlock>("VersionText")?.Text;
            about?.Close();
            window.Close();
            return version;
        });
        Assert.Equal(AboutWindow.Version, version);
    }

    [Fact]
    public async Task CloseWindowHidesTheWindowWhileKeptInTheTrayAndClosesItOtherwise()
    {
        var (hidden, closedInTray, closedOtherwise) = await Headless.Run(() =>
        {
            // The same instance goes to the shell and to SettingsViewModel, so the StayInTray
            // value set through settings is the one Close window reads.
            var preferences = new DesktopPreferences(_session.Home);
            var (window, _) = Open(preferences);
            var closed = false;
            window.Closed += (_, _) => closed = true;
            var settings = new SettingsViewModel(_session, preferences) { StayInTray = true };
            Command(window, Strings.FileMenu, Strings.CloseWindow).Run();
            // Both results are taken before StayInTray is turned off, since the second run changes
            // them.
            var hidden = !window.IsVisible;
            var closedInTray = closed;
            settings.StayInTray = false;
            // The window was only hidden, so it is shown again before the second Close window,
            // which this time really closes it and needs no Close call after.
            window.Show();
            Command(window, Strings.FileMenu, Strings.CloseWindow).Run();
            return (hidden, closedInTray, closed);
        });
        Assert.True(hidden);
        Assert.False(closedInTray);
        Assert.True(closedOtherwise);
    }

    [Fact]
    public async Task ZoomInScalesTheMainWindowsContent()
    {
        var scale = await Headless.Run(() =>
        {
            var (window, _) = Open();
            // One step from the default scale: 1.0 becomes 1.25, which the assertion expects.
            Command(window, Strings.ViewMenu, Strings.ZoomIn).Run();
            // The as cast yields null if the transform is not a ScaleTransform, failing the
            // assertion rather than throwing here.
            var scale = (window.FindControl<LayoutTransformControl>("Zoom")!.LayoutTransform as Avalonia.Media.ScaleTransform)?.ScaleX;
            InterfaceZoom.ActualSize();
            window.Close();
            return scale;
        });
        Assert.Equal(1.25, scale);
    }

    [Fact]
    public async Task QuickSearchCtrlEnterShowsTheItemTheListsSearchHid()
    {
        // Both items exist before Open so the item list loads them.
        _session.Write(vault => { vault.CreateEntryAtPath(new VaultEntry { Title = "GitHub" }); vault.CreateEntryAtPath(new VaultEntry { Title = "Evil" }); return true; }, made => made);
        var shown = await Headless.Run(() =>
        {
            var (window, shell) = Open();
            // The list's own search for "evil" hides the other item from the main list.
            shell.Items.Search = "evil";
            QuickSearchWindow? quick = null;
            // A class handler catches the quick search window when it opens; the using removes it
            // when OpenQuickSearch returns, so the window must open during that call.
            using (Window.WindowOpenedEvent.AddClassHandler<QuickSearchWindow>((opened, _) => quick = opened))
                ((Qualelia.App.App)Avalonia.Application.Current!).OpenQuickSearch(window, shell);
            var model = (QuickSearchViewModel)quick!.DataContext!;
            model.Search = "git";
            // Opening in the main window must select the item even though the list's search hid
            // it.
            model.OpenInWindow();
            return shell.Items.Selected?.Title;
        });
        Assert.Equal("GitHub", shown);
    }

    [Fact]
    public async Task TheWindowsLayoutAndTheItemsOrderComeBackAfterARestart()
    {
        var back = await Headless.Run(() =>
        {
            var (window, shell) = Open(new DesktopPreferences(_session.Home));
            (window.Width, window.Height) = (1000, 700);
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            // Zoom goes from 100 to 125 percent; the setting must come back after the restart.
            InterfaceZoom.Enlarge();
            shell.ToggleSidebar();
            // ItemColumns[0] is the title column, first sorted ascending, giving
            // "items:title:asc".
            shell.Items.SortByCommand.Execute(TableStates.ItemColumns[0]);
            window.Close();
            // Zoom is reset before reopening, so 125 read back can only come from the stored
            // preferences.
            InterfaceZoom.ActualSize();
            (window, shell) = Open(new DesktopPreferences(_session.Home));
            var back = (window.ClientSize, InterfaceZoom.Percent, shell.SidebarHidden, shell.Items.Table.SortText);
            InterfaceZoom.ActualSize();
            window.Close();
            return back;
        });
        Assert.Equal((new Avalonia.Size(1000, 700), 125, true, "items:title:asc"), back);
    }

    [Fact]
    public async Task ResetListOrderPutsTheItemsBackNewestFirst()
    {
        // Alpha is written before Bravo, so newest first lists Bravo then Alpha.
        foreach (var title in new[] { "Alpha", "Bravo" })
            _session.Write(vault => { vault.CreateEntryAtPath(new VaultEntry { Title = title }); return true; }, made => made);
        var reset = await Headless.Run(() =>
        {
            var (window, shell) = Open();
            var command = Command(window, Strings.ViewMenu, Strings.ResetListOrder);
            string Titles() => string.Join(",", shell.Items.Rows.Select(row => row.Title));
            // In the default order the reset has nothing to undo, so CanRun is false.
            var before = (command.CanRun(), Titles());
            // Sorting by title gives Alpha,Bravo and enables the reset.
            shell.Items.SortByCommand.Execute(TableStates.ItemColumns[0]);
            var chosen = (command.CanRun(), Titles());
            // Running it restores Bravo,Alpha and disables it again.
            command.Run();
            var after = (command.CanRun(), Titles());
            window.Close();
            return (before, chosen, after);
        });
        Assert.Equal(((false, "Bravo,Alpha"), (true, "Alpha,Bravo"), (false, "Bravo,Alpha")), reset);
    }

    [Fact]
    public async Task NewItemFromTemplateOpensTheNewItemSheet()
    {
        var adding = await Headless.Run(() =>
        {
            var (window, shell) = Open();
            Command(window, Strings.FileMenu, Strings.NewItemFromTemplateLabel).Run();
            // Read while the window is open; the new-item sheet is driven by this flag.
            var adding = shell.Items.IsAdding;
            window.Close();
            return adding;
        });
        Assert.True(adding);
    }
}
