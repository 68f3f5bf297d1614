using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Threading;
using Qualelia.App;
using Qualelia.App.Navigation;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.App.Views;
using Qualelia.Core;
using Qualelia.Core.Audit;
using Qualelia.Core.Internal;
using Qualelia.Core.Recent;

namespace Qualelia.Tests;

/// <summary>The settings screen: the idle lock, the vault's master password and the recent vaults.</summary>
public class SettingsTests : IDisposable
{
    private readonly string _home = Directory.CreateTempSubdirectory("qualelia-settings-").FullName;
    private readonly AppVaultSession _session;

    static SettingsTests() => TestKeyDerivation.Cheap = true;

    public SettingsTests()
    {
        _session = new AppVaultSession(_home);
        Assert.Equal(VaultCreationOutcome.Created, _session.Create(VaultPath, "old-one", "old-one", null, out _));
    }

    public void Dispose()
    {
        _session.Dispose();
        Directory.Delete(_home, true);
    }

    private string VaultPath => Path.Combine(_home, "Work.kdbx");

    private static void Type(ISecretSink sink, string text)
    {
        foreach (var c in text) sink.Type(c);
    }

    [Fact]
    public async Task ChangingTheIdleTimeoutOnTheSettingsScreenIsSavedAndLocksTheSessionSooner()
    {
        var picked = await Headless.Run(() =>
        {
            var shell = new ShellViewModel(_session) { Preferences = new DesktopPreferences(_home) };
            var window = new Window { Width = 1100, Height = 800, Content = new ShellView { DataContext = shell } };
            window.Show();
            shell.Current = Destinations.Of(DestinationKind.Settings);
            window.UpdateLayout();
            var lockAfter = window.FindDescendantNamed<ComboBox>("LockAfter")!;
            lockAfter.SelectedItem = lockAfter.Items.OfType<IdleChoice>().Single(choice => choice.Seconds == 300);
            Dispatcher.UIThread.RunJobs();
            window.Close();
            return lockAfter.SelectedItem;
        });
        Assert.NotNull(picked);
        Assert.Contains("idle_timeout_seconds = 300", File.ReadAllText(QualeliaHome.SettingsPath(_home)));
        Assert.Equal(TimeSpan.FromMinutes(5), _session.IdleTimeout);
    }

    [Fact]
    public void AChangedMasterPasswordUnlocksTheVaultAndTheOldOneNoLonger()
    {
        var settings = new SettingsViewModel(_session, new DesktopPreferences(_home));
        settings.OpenAccessFormCommand.Execute(null);
        Type(settings.CurrentPassword, "old-one");
        settings.PasswordChange = settings.PasswordChoices.Single(choice => choice.Choice == KeyfileChoice.Attach);
        Type(settings.NewPassword, "new-one");
        Type(settings.ConfirmPassword, "new-one");
        settings.ReviewAccessChangeCommand.Execute(null);
        settings.ConfirmAccessChangeCommand.Execute(null);
        Assert.False(settings.IsAccessFormOpen);
        _session.Lock(VaultLockReason.Manual);

        using (var old = new VaultKeyParts("old-one"u8.ToArray(), null, null, null))
            Assert.Equal(UnlockOutcome.WrongPassword, _session.Open(VaultPath, old, out _));
        using (var changed = new VaultKeyParts("new-one"u8.ToArray(), null, null, null))
            Assert.Equal(UnlockOutcome.Opened, _session.Open(VaultPath, changed, out _));
    }

    [Fact]
    public void ForgettingTheRecentVaultsEmptiesTheListButLeavesTheVaults()
    {
        var recent = QualeliaHome.RecentPath(_home);
        RecentVaults.Save(recent, [new RecentVault(VaultPath), new RecentVault(Path.Combine(_home, "Home.kdbx"))]);
        var settings = new SettingsViewModel(_session, new DesktopPreferences(_home));
        Assert.Equal(2, settings.RecentVaultsCount);

        settings.AskForgetAllCommand.Execute(null);
        Assert.True(settings.IsConfirmingForgetAll);
        settings.ConfirmForgetAllCommand.Execute(null);

        Assert.Empty(RecentVaults.Load(recent));
        Assert.Equal(0, settings.RecentVaultsCount);
        Assert.True(File.Exists(VaultPath));
    }
}
