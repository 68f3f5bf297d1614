// Updates and crash reports against stubs/ShareServer started in this process on a free
// 127.0.0.1 port: its /updates/ feed (a folder of files the tests write) through
// QUALELIA_UPDATE_URL, and its /v1/crash endpoint through QUALELIA_CRASH_URL; and the diagnostics
// page's Copy Diagnostics button and its row for a run that ended unexpectedly.
using System.Security.Cryptography;
using Avalonia.Controls;
using Avalonia.VisualTree;
using Qualelia.App;
using Qualelia.App.Clipboard;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.App.Views;
using Qualelia.Core;
using Qualelia.Core.CrashReports;
using Qualelia.Core.Updates;
using Qualelia.Stubs.ShareServer;

namespace Qualelia.Tests;

/// <summary>One stand-in server with a feed folder and a crash folder, and the environment pointing at it.</summary>
public sealed class FeedServerFixture : IDisposable
{
    /// <summary>
    /// Starts the server and points both environment variables at it. The update variable gets the
    /// full feed URL, while the crash variable gets only scheme, host and port from
    /// GetLeftPart(UriPartial.Authority).
    /// </summary>
    public FeedServerFixture()
    {
        Server = ShareServerFixture.StartOnFreePort(feed: Feed, crashes: Directory.CreateTempSubdirectory("qualelia-crashes-").FullName);
        Environment.SetEnvironmentVariable(UpdateClient.EnvironmentVariable, Server.Feed.ToString());
        Environment.SetEnvironmentVariable(CrashSender.EnvironmentVariable, Server.Address.GetLeftPart(UriPartial.Authority));
    }

    /// <summary>
    /// The property initializer runs before the constructor body, so Feed already names a folder
    /// when the constructor hands it to the server.
    /// </summary>
    public string Feed { get; } = Directory.CreateTempSubdirectory("qualelia-feed-").FullName;

    public ShareServer Server { get; }

    /// <summary>
    /// Clears both variables before stopping the server, so later code in the process does not read
    /// an address that no longer answers.
    /// </summary>
    public void Dispose()
    {
        Environment.SetEnvironmentVariable(UpdateClient.EnvironmentVariable, null);
        Environment.SetEnvironmentVariable(CrashSender.EnvironmentVariable, null);
        Server.Dispose();
        Directory.Delete(Feed, true);
    }
}

/// <summary>
/// Shares one FeedServerFixture across the class while each test gets its own home. Dispose puts
/// back the APPIMAGE and APPDIR values read at construction, because the update test overwrites
/// them.
/// </summary>
public sealed class UpdatesTests(FeedServerFixture fixture) : IClassFixture<FeedServerFixture>, IDisposable
{
    private readonly string _home = Directory.CreateTempSubdirectory("qualelia-updates-").FullName;
    private readonly string? _appImage = Environment.GetEnvironmentVariable("APPIMAGE");
    private readonly string? _appDir = Environment.GetEnvironmentVariable("APPDIR");

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("APPIMAGE", _appImage);
        Environment.SetEnvironmentVariable("APPDIR", _appDir);
        Directory.Delete(_home, true);
    }

    /// <summary>An AppImage as LinuxAppImageUpdate tells one: the ELF magic, then "AI" 2 at offset 8.</summary>
    private static byte[] AppImage(string body) => [0x7f, (byte)'E', (byte)'L', (byte)'F', 2, 1, 1, 0, (byte)'A', (byte)'I', 2, .. System.Text.Encoding.UTF8.GetBytes(body)];

    [Fact]
    public async Task TheCheckFindsANewerVersionDownloadsItAndInstallsItOnlyWhenItsSha256Matches()
    {
        // This copy (1.0.0) runs as an AppImage; the feed offers 1.2.0.
        var installed = Path.Combine(_home, "qualelia.AppImage");
        File.WriteAllBytes(installed, AppImage("1.0.0"));
        Environment.SetEnvironmentVariable("APPIMAGE", installed);
        Environment.SetEnvironmentVariable("APPDIR", AppContext.BaseDirectory);
        const string name = "qualelia-app-1.2.0-linux-x64.AppImage";
        var release = Directory.CreateDirectory(Path.Combine(fixture.Feed, "v1.2.0")).FullName;
        var offered = AppImage("1.2.0");
        // latest.json names the version and its notes. The package goes under a v1.2.0 folder with
        // the release file name, the layout the update check is expected to follow.
        File.WriteAllText(Path.Combine(fixture.Feed, "latest.json"), """{"version": "1.2.0", "notes": "Faster unlock."}""");
        File.WriteAllBytes(Path.Combine(release, name), offered);

        // The last argument runs each work item simply by calling it, with nothing scheduled in
        // between.
        using var updates = new AppUpdates(CoreUpdater.ForThisProcess(_home), new DesktopPreferences(_home), TimeProvider.System, work => work());
        UpdateInstall? relaunched = null;
        // Relaunch is replaced so the test records the ready install instead of restarting the
        // process.
        updates.Relaunch = install => relaunched = install;
        await updates.CheckNowCommand.ExecuteAsync(null);
        Assert.Equal(UpdateState.Available, updates.State);
        Assert.Contains("1.2.0", updates.Status);
        Assert.Equal("Faster unlock.", updates.Notes);

        // A sidecar whose digest is not the package's: refused, and the running copy left as it was.
        File.WriteAllText(Path.Combine(release, name + ".sha256"), new string('0', 64) + "  " + name + "\n");
        await updates.UpdateCommand.ExecuteAsync(null);
        Assert.Equal(UpdateState.Refused, updates.State);
        Assert.Equal(Strings.UpdateRefusedChecksum, updates.Status);
        Assert.Null(relaunched);
        Assert.Equal(AppImage("1.0.0"), File.ReadAllBytes(installed));

        // The sidecar has the sha256sum layout: lowercase hex digest, two spaces, then the file
        // name. This time the digest is the real one of the offered bytes.
        File.WriteAllText(Path.Combine(release, name + ".sha256"), Convert.ToHexStringLower(SHA256.HashData(offered)) + "  " + name + "\n");
        await updates.UpdateCommand.ExecuteAsync(null);
        Assert.True(relaunched?.IsReady);
        // Only after the digest matches does the file named by APPIMAGE hold the offered 1.2.0
        // bytes.
        Assert.Equal(offered, File.ReadAllBytes(installed));
    }

    [Fact]
    public async Task ACrashIsNeitherKeptNorSentBeforeTheTermsAreAgreedAndIsKeptThenSentAfter()
    {
        // ManualClock lets the test move past CrashSender.FirstPass without waiting in real time.
        var clock = new ManualClock(DateTimeOffset.UtcNow);
        using var crashes = new CrashReporting(_home, new DesktopPreferences(_home),
            CrashReporting.EndpointFor(Environment.GetEnvironmentVariable(CrashSender.EnvironmentVariable), null), clock);
        crashes.Start();
        // Counting reports already on the shared server keeps this test's count independent of
        // what other tests sent.
        var sentBefore = fixture.Server.CrashReports().Count;

        // Before agreement, Crash returns false, and nothing is waiting even once the first send
        // pass is due.
        Assert.False(crashes.Crash(Thrown("before the terms")));
        clock.Advance(CrashSender.FirstPass);
        Assert.Empty(crashes.Waiting());
        Assert.Equal(sentBefore, fixture.Server.CrashReports().Count);

        // After Agree(send: true), a crash is kept in Waiting but not sent until the clock reaches
        // FirstPass.
        crashes.Agree(send: true);
        Assert.True(crashes.Crash(Thrown("after the terms")));
        Assert.Single(crashes.Waiting());
        Assert.Equal(sentBefore, fixture.Server.CrashReports().Count);

        clock.Advance(CrashSender.FirstPass);
        // Sending happens off the test thread, so the test polls for up to 100 × 50 ms, about 5 s,
        // for the queue to empty.
        for (var waited = 0; crashes.Waiting().Count > 0 && waited < 100; waited++)
            await Task.Delay(50);
        Assert.Empty(crashes.Waiting());
        // Exactly one new report arrived, and it carries the exception's type name.
        var sent = Assert.Single(fixture.Server.CrashReports().Skip(sentBefore));
        Assert.Contains("InvalidOperationException", sent);
    }

    [Fact]
    public async Task DiagnosticsCopiesItsText()
    {
        var board = new TestClipboard();
        using var session = new AppVaultSession(_home);
        using var clipboard = new ClipboardCountdown(board, TimeProvider.System);
        // The view model copies through a ClipboardCountdown wrapped around the test board, so the
        // copied text can be read from board.Text.
        var diagnostics = new DiagnosticsViewModel(session, _home, clipboard: clipboard);
        await Headless.Run(() =>
        {
            var window = new Window { Content = new DiagnosticsView { DataContext = diagnostics }, Width = 800, Height = 600 };
            window.Show();
            var copy = window.GetVisualDescendants().OfType<Button>().Single(button => button.Name == "CopyDiagnostics");
            copy.Command!.Execute(null);
            window.Close();
            return 0;
        });
        // The copy reaches the board asynchronously, so the test polls for up to 100 × 20 ms.
        for (var waited = 0; board.Text is null && waited < 100; waited++)
            await Task.Delay(20);
        // Line endings are normalized so the expected four-line text uses \n on every platform.
        Assert.Equal($"{Strings.Version}: {CoreInfo.Version}\n{Strings.Vault}: none\n{Strings.QualeliaHome}: {_home} ({Strings.SetByQualeliaHome})\n{Strings.AnsweringAgents}: {Strings.No}",
            board.Text?.ReplaceLineEndings("\n"));
    }

    [Fact]
    public async Task ARunThatEndedUnexpectedlyIsListedOnDiagnosticsWithNoExceptionType()
    {
        var clock = new ManualClock(DateTimeOffset.UtcNow);
        // Killed: agreed and sending, then never disposed, so its run is still marked as running.
        new CrashReporting(_home, new DesktopPreferences(_home), null, clock).Agree(send: true);
        // A second reporter over the same home is expected, once started, to find the run left
        // marked as running and list it.
        using var crashes = new CrashReporting(_home, new DesktopPreferences(_home), null, clock);
        crashes.Start();
        using var session = new AppVaultSession(_home);
        using var shell = new ShellViewModel(session) { Crashes = crashes };
        var title = await Headless.Run(() =>
        {
            var window = new Window { Content = new ShellView { DataContext = shell }, Width = 1100, Height = 720 };
            window.Show();
            // Navigating to Diagnostics makes shell.Content a DiagnosticsViewModel, whose Reports
            // must hold exactly that one run.
            shell.Current = Qualelia.App.Navigation.Destinations.Of(Qualelia.App.Navigation.DestinationKind.Diagnostics);
            // UpdateLayout has the page built before its view model is read.
            window.UpdateLayout();
            window.Close();
            return Assert.Single(((DiagnosticsViewModel)shell.Content!).Reports).Title;
        });
        // The title has the clock's date and nothing after the separator, because the killed run
        // left no exception type.
        Assert.Equal($"Crash on {clock.GetUtcNow():yyyy-MM-dd} · ", title);
    }

    /// <summary>
    /// Throwing and catching gives the exception a stack trace, as a real crash would have; an
    /// exception that is only constructed has none.
    /// </summary>
    private static Exception Thrown(string message)
    {
        try
        {
            throw new InvalidOperationException(message);
        }
        catch (InvalidOperationException e)
        {
            return e;
        }
    }
}
