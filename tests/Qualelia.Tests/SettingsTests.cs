/*
 * Drives the settings view model and, through headless Avalonia windows, the settings screen. Each
 * test runs against a vault session created fresh in its own temporary home, then checks what
 * lands on disk, in the session and on the clipboard. The constructor creates the vault keyed by
 * "old-one", and Dispose removes everything. Tests that change the process environment go through
 * WithEnvironment, which records each variable's earlier value once so that Dispose can put it
 * back. The Click helper presses and releases the left button at a control's centre, and the share
 * tests reuse it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Qualelia.App;
using Qualelia.App.Clipboard;
using Qualelia.App.Navigation;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.App.Views;
using Qualelia.Core;
using Qualelia.Core.Audit;
using Qualelia.Core.Browser;
using Qualelia.Core.Internal;
using Qualelia.Core.Recent;

namespace Qualelia.Tests;

/// <summary>The settings screen: the idle lock, the vault's master password and its backups, the recent vaults, the browsers' host switch and the command's link.</summary>
public class SettingsTests : IDisposable
{
    /// <summary>
    /// Each test instance gets a fresh temporary folder that is both the app's home and the vault's
    /// folder; Dispose deletes it recursively.
    /// </summary>
    private readonly string _home = Directory.CreateTempSubdirectory("qualelia-settings-").FullName;
    private readonly AppVaultSession _session;

    /// <summary>
    /// Set in the static constructor, before the first instance creates a vault, so every vault in
    /// this class is made with TestKeyDerivation.Cheap on.
    /// </summary>
    static SettingsTests() => TestKeyDerivation.Cheap = true;

    public SettingsTests()
    {
        _session = new AppVaultSession(_home);
        // The test fails here unless the outcome is Created, so each test starts from a vault at
        // VaultPath keyed by "old-one" and given the same password twice.
        Assert.Equal(VaultCreationOutcome.Created, _session.Create(VaultPath, "old-one", "old-one", null, out _));
    }

    public void Dispose()
    {
        // Restores every variable WithEnvironment touched to the value it had before its first
        // change, including null for ones that were unset, before the session and folder go away.
        foreach (var (name, value) in _environment)
            Environment.SetEnvironmentVariable(name, value);
        _session.Dispose();
        Directory.Delete(_home, true);
    }

    /// <summary>The environment as it was before <see cref="WithEnvironment"/> changed it.</summary>
    private readonly Dictionary<string, string?> _environment = [];

    /// <summary>Runs this copy under a home folder of its own with the environment <paramref name="variables"/> set; returns the home.</summary>
    private string WithEnvironment(params (string Name, string? Value)[] variables)
    {
        // Every call uses the same user folder under the test's home; CreateDirectory returns the
        // existing folder if it is already there.
        var home = Directory.CreateDirectory(Path.Combine(_home, "user")).FullName;
        // HOME is set first and XDG_CONFIG_HOME is cleared last, so configuration paths fall back
        // to HOME/.config. A caller that also names HOME overrides it, because the later set wins.
        foreach (var (name, value) in variables.Prepend(("HOME", home)).Append(("XDG_CONFIG_HOME", null)))
        {
            // TryAdd keeps only the first recorded value, so a variable set twice is still
            // restored to what it was before this test changed it.
            _environment.TryAdd(name, Environment.GetEnvironmentVariable(name));
            Environment.SetEnvironmentVariable(name, value);
        }
        return home;
    }

    /// <summary>
    /// The vault sits directly in the temporary home, which is also the session's home folder.
    /// </summary>
    private string VaultPath => Path.Combine(_home, "Work.kdbx");

    /// <summary>
    /// Feeds the text one character at a time, as keystrokes would reach the secret sink.
    /// </summary>
    private static void Type(ISecretSink sink, string text)
    {
        foreach (var c in text) sink.Type(c);
    }

    [Fact]
    public async Task ChangingTheIdleTimeoutOnTheSettingsScreenIsSavedAndLocksTheSessionSooner()
    {
        // The window work runs inside Headless.Run, and the selected item read back from the combo
        // box is its result.
        var picked = await Headless.Run(() =>
        {
            var shell = new ShellViewModel(_session) { Preferences = new DesktopPreferences(_home) };
            var window = new Window { Width = 1100, Height = 800, Content = new ShellView { DataContext = shell } };
            window.Show();
            // Navigating to Settings swaps the shell's content, and UpdateLayout then builds the
            // visual tree so the named combo box can be found.
            shell.Current = Destinations.Of(DestinationKind.Settings);
            window.UpdateLayout();
            var lockAfter = window.FindDescendantNamed<ComboBox>("LockAfter")!;
            // Picks the 300-second choice by value rather than by position; Single fails unless
            // exactly one choice has that value.
            lockAfter.SelectedItem = lockAfter.Items.OfType<IdleChoice>().Single(choice => choice.Seconds == 300);
            // Runs pending dispatcher work so the selection's effect is applied before the window
            // closes.
            Dispatcher.UIThread.RunJobs();
            window.Close();
            return lockAfter.SelectedItem;
        });
        Assert.NotNull(picked);
        // The 300 seconds must be written to the settings file under the home and must reach the
        // session as 5 minutes.
        Assert.Contains("idle_timeout_seconds = 300", File.ReadAllText(QualeliaHome.SettingsPath(_home)));
        Assert.Equal(TimeSpan.FromMinutes(5), _session.IdleTimeout);
    }

    [Fact]
    public void AChangedMasterPasswordUnlocksTheVaultAndTheOldOneNoLongerAndTheVaultAsItWasIsCountedAmongTheBackups()
    {
        var settings = new SettingsViewModel(_session, new DesktopPreferences(_home));
        // Opens the access form. The change then needs the current password, a keyfile choice, the
        // new password twice, a review and a confirmation, in that order.
        settings.OpenAccessFormCommand.Execute(null);
        Type(settings.CurrentPassword, "old-one");
        // The vault was made without a keyfile, and afterwards the new password alone opens it.
        settings.PasswordChange = settings.PasswordChoices.Single(choice => choice.Choice == KeyfileChoice.Attach);
        Type(settings.NewPassword, "new-one");
        Type(settings.ConfirmPassword, "new-one");
        settings.ReviewAccessChangeCommand.Execute(null);
        settings.ConfirmAccessChangeCommand.Execute(null);
        // A confirmed change closes the form.
        Assert.False(settings.IsAccessFormOpen);
        // The vault as it was is kept among the backups, which the new key does not open.
        Assert.StartsWith($"{Strings.Backups}: 1 ", settings.BackupsSummary);
        // Locking first makes each Open below read the rewritten file with its own key.
        _session.Lock(VaultLockReason.Manual);

        // The old password is refused with WrongPassword specifically, not with any other outcome.
        using (var old = new VaultKeyParts("old-one"u8.ToArray(), null, null, null))
            Assert.Equal(UnlockOutcome.WrongPassword, _session.Open(VaultPath, old, out _));
        using (var changed = new VaultKeyParts("new-one"u8.ToArray(), null, null, null))
            Assert.Equal(UnlockOutcome.Opened, _session.Open(VaultPath, changed, out _));
    }

    [Fact]
    public void ForgettingTheRecentVaultsEmptiesTheListButLeavesTheVaults()
    {
        // Two entries are saved: this vault and a path that was never created. The view model
        // counts both.
        var recent = QualeliaHome.RecentPath(_home);
        RecentVaults.Save(recent, [new RecentVault(VaultPath), new RecentVault(Path.Combine(_home, "Home.kdbx"))]);
        var settings = new SettingsViewModel(_session, new DesktopPreferences(_home));
        Assert.Equal(2, settings.RecentVaultsCount);

        // Forgetting takes two steps: asking only sets IsConfirmingForgetAll, and the list is
        // cleared by the confirm command.
        settings.AskForgetAllCommand.Execute(null);
        Assert.True(settings.IsConfirmingForgetAll);
        settings.ConfirmForgetAllCommand.Execute(null);

        // Both the file on disk and the view model's count are empty afterwards, while the vault
        // file itself is still there.
        Assert.Empty(RecentVaults.Load(recent));
        Assert.Equal(0, settings.RecentVaultsCount);
        Assert.True(File.Exists(VaultPath));
    }

    [Fact]
    public async Task TheBrowsersSwitchWritesTheNativeMessagingManifestAndTurnedOffRemovesIt()
    {
        // The qualelia command on PATH, and Chrome's profile in the home folder.
        var bin = Directory.CreateDirectory(Path.Combine(_home, "bin")).FullName;
        // A shell script named qualelia is written into bin and made readable and executable by
        // its owner, so a PATH lookup finds it.
        File.WriteAllText(Path.Combine(bin, "qualelia"), "#!/bin/sh\n");
        File.SetUnixFileMode(Path.Combine(bin, "qualelia"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
        // PATH holds only the bin folder and APPIMAGE is unset; the returned home is the user
        // folder HOME now points to.
        var home = WithEnvironment(("PATH", bin), ("APPIMAGE", null));
        // The browser's Default profile folder is created under HOME/.config, and the manifest
        // checked below lies in the same browser config folder.
        Directory.CreateDirectory(Path.Combine(home, ".config", "google-chrome", "Default"));
        var manifest = Path.Combine(home, ".config", "google-chrome", "NativeMessagingHosts", "com.qualelia.browser.json");
        var (on, off) = await Headless.Run(() =>
        {
            var shell = new ShellViewModel(_session) { Preferences = new DesktopPreferences(_home) };
            var window = new Window { Width = 1100, Height = 720, Content = new ShellView { DataContext = shell } };
            window.Show();
            shell.Current = Destinations.Of(DestinationKind.Settings);
            // The settings content is a SettingsViewModel; choosing the Browser section and
            // opening the hosts group puts the host rows into the visual tree.
            var settings = (SettingsViewModel)shell.Content!;
            settings.Section = SettingsSectionChoice.Browser;
            settings.BrowserHosts.IsOpen = true;
            // Lays out the window again and finds the single toggle whose row is bound to
            // HostBrowser.Chrome; it is looked up afresh before each click.
            ToggleSwitch Chrome()
            {
                window.UpdateLayout();
                return window.FindDescendantNamed<ItemsControl>("BrowserHostsList")!.GetVisualDescendants().OfType<ToggleSwitch>()
                    .Single(toggle => toggle.DataContext is BrowserHostRow { Browser: HostBrowser.Chrome });
            }
            // The first click turns the host on, and the manifest must exist; the second click
            // turns it off, and the file must be gone.
            Click(window, Chrome());
            var on = File.Exists(manifest);
            Click(window, Chrome());
            window.Close();
            return (on, File.Exists(manifest));
        });
        Assert.True(on);
        Assert.False(off);
    }

    internal static void Click(Window window, Control control)
    {
        // Converts the control's centre into window coordinates so the mouse events land on it.
        // TranslatePoint gives null when the two share no visual root, and reading Value then
        // throws.
        var at = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
        // A press and a release at the same point make one click.
        window.MouseDown(at, MouseButton.Left);
        window.MouseUp(at, MouseButton.Left);
    }

    [Fact]
    public void LinkingTheCommandWhereItsFolderIsNotOnPathSaysSo()
    {
        // From an AppImage, whose link goes to ~/.local/bin.
        var home = WithEnvironment(("PATH", "/usr/bin:/bin"), ("APPIMAGE", Path.Combine(_home, "qualelia.AppImage")), ("APPDIR", AppContext.BaseDirectory));
        var settings = new SettingsViewModel(_session, new DesktopPreferences(_home));
        // Linking must be offered under these variables before it is attempted.
        Assert.True(settings.CanLinkCli);

        settings.LinkCliCommand.Execute(null);

        Assert.True(File.Exists(Path.Combine(home, ".local", "bin", "qualelia")));
        // The note names the exact folder, since PATH here holds only /usr/bin and /bin.
        Assert.Equal($"{Path.Combine(home, ".local", "bin")} is not on PATH", settings.CliLinkNote);
    }

    [Fact]
    public async Task TheShellHookGroupShowsTheLineForTheUsersShellAndCopyPutsItOnTheClipboard()
    {
        // SHELL decides which shell the hook line is written for; PATH and the packaging variables
        // match the link test, and the link button is expected to be visible.
        WithEnvironment(("SHELL", "/usr/bin/zsh"), ("PATH", "/usr/bin:/bin"), ("APPIMAGE", Path.Combine(_home, "qualelia.AppImage")), ("APPDIR", AppContext.BaseDirectory));
        // TestClipboard keeps what is copied, read back below as board.Text.
        var board = new TestClipboard();
        var (line, note, link) = await Headless.Run(() =>
        {
            // The countdown wraps the test clipboard on the system clock and is disposed when the
            // lambda ends.
            using var clipboard = new ClipboardCountdown(board, TimeProvider.System);
            var settings = new SettingsViewModel(_session, new DesktopPreferences(_home), clipboard: clipboard) { Section = SettingsSectionChoice.Agents };
            var window = new Window { Width = 1100, Height = 720, Content = new SettingsView { DataContext = settings } };
            window.Show();
            window.UpdateLayout();
            // Clicks Copy, then reads the shown line, the note and the link button's visibility
            // before the window closes.
            Click(window, window.FindDescendantNamed<Button>("CopyShellHook")!);
            var shown = (window.FindDescendantNamed<TextBlock>("ShellHookLine")!.Text, window.FindDescendantNamed<TextBlock>("ShellHookNote")!.Text,
                window.FindDescendantNamed<Button>("LinkCliForShellHook")!.IsEffectivelyVisible);
            window.Close();
            return shown;
        });
        // For zsh the line evals the output of qualelia hook zsh, the copied text matches it
        // exactly, and the note points at ~/.zshrc.
        Assert.Equal("eval \"$(qualelia hook zsh)\"", line);
        Assert.Equal(line, board.Text);
        Assert.Equal("Add this line to ~/.zshrc; new terminals pick it up.", note);
        Assert.True(link);
    }
}
