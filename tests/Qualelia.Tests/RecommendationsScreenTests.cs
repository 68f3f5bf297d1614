// The security page over an unlocked session: findings grouped on the page, a dismissal kept after
// the vault is locked and opened again, a conflicted copy reviewed and merged, the key-derivation
// advice taken, a lost tag restored, keys in notes moved and expiries reminded of as far as Settings
// says, all through RecommendationsViewModel.
using KeePassLib;
using KeePassLib.Keys;
using KeePassLib.Serialization;
using Qualelia.App;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.Core;
using Qualelia.Core.Internal;

namespace Qualelia.Tests;

public sealed class RecommendationsScreenTests : IDisposable
{
    private const string Password = "correct horse";
    private readonly string _dir = Directory.CreateTempSubdirectory("qualelia-security-").FullName;
    private readonly AppVaultSession _session;

    public RecommendationsScreenTests()
    {
        TestKeyDerivation.Cheap = true;
        _session = new AppVaultSession(Path.Combine(_dir, "home"));
    }

    public void Dispose()
    {
        _session.Dispose();
        Directory.Delete(_dir, true);
    }

    private string VaultPath => Path.Combine(_dir, "v.kdbx");

    private void CreateVault() =>
        Assert.Equal(VaultCreationOutcome.Created, _session.Create(VaultPath, Password, Password, null, out _));

    private void Reopen(string path)
    {
        _session.Lock(VaultLockReason.Manual);
        using var parts = new VaultKeyParts(System.Text.Encoding.UTF8.GetBytes(Password), null, null, null);
        Assert.Equal(UnlockOutcome.Opened, _session.Open(path, parts, out _));
    }

    private void Add(string title, string password, string notes = "") =>
        Assert.Null(_session.Write(vault =>
        {
            vault.CreateEntryAtPath(new VaultEntry { Title = title, GroupPath = "Web", Kind = ItemKind.Login, Password = password, Notes = notes, Url = "https://github.com/login" });
            return true;
        }, added => added).Problem("add it again"));

    [Fact]
    public async Task FindingsAreGroupedOnThePageAndADismissalOutlastsReopening()
    {
        CreateVault();
        Add("Mail", "abc");
        Add("Shop", "T7#qLx!9vR2@mW5$zK8&pN3^");
        Add("Bank", "T7#qLx!9vR2@mW5$zK8&pN3^");
        var page = new RecommendationsViewModel(_session);
        Assert.Equal(["Weak passwords", "Reused passwords"], page.PasswordGroups.Select(group => group.Title));

        page.PasswordGroups[0].Rows[0].DismissCommand.Execute(null);
        Reopen(VaultPath);
        var again = new RecommendationsViewModel(_session);
        Assert.True(again.PasswordGroups[0].Rows[0].IsDismissed);
        Assert.False(again.PasswordGroups[1].Rows[0].IsDismissed);

        var shown = await Headless.Run(() =>
        {
            var window = new Avalonia.Controls.Window { Width = 900, Height = 700, Content = new Qualelia.App.Views.RecommendationsView { DataContext = again } };
            window.Show();
            var groups = window.FindDescendantNamed<Avalonia.Controls.ItemsControl>("PasswordGroups")?.ItemCount;
            var first = window.FindDescendantNamed<Avalonia.Controls.TextBlock>("PasswordItem")?.Text;
            window.Close();
            return (groups, first);
        });
        Assert.Equal((2, "Mail"), shown);
    }

    [Fact]
    public void ChangePasswordOpensTheItemInItsEditor()
    {
        CreateVault();
        Add("Mail", "abc");
        using var shell = new ShellViewModel(_session);
        shell.Current = Qualelia.App.Navigation.Destinations.Of(Qualelia.App.Navigation.DestinationKind.Recommendations);
        ((RecommendationsViewModel)shell.Content!).PasswordGroups[0].Rows[0].ChangePasswordCommand.Execute(null);
        Assert.Equal("Mail", shell.Items.Detail?.Name.Title);
        Assert.True(shell.Items.Detail!.IsEditing);
    }

    [Fact]
    public void ExpiresSoonReachesAsFarAsTheSavedExpiryRemindersAndOffShowsNone()
    {
        CreateVault();
        Add("Card", "T7#qLx!9vR2@mW5$zK8&pN3^");
        _session.Unlocked!.SetExpiry(EntryName.Parse("Web/Card"), DateTimeOffset.UtcNow.AddDays(20));
        var settings = new SettingsViewModel(_session, new DesktopPreferences(_session.Home));

        settings.ExpiryReminder = settings.ExpiryReminderChoices.Single(choice => choice.Days == 30);
        Assert.Equal(["Expires soon"], new RecommendationsViewModel(_session).ReminderGroups.Select(group => group.Heading));
        settings.ExpiryReminder = settings.ExpiryReminderChoices.Single(choice => choice.Days == 0);
        Assert.Empty(new RecommendationsViewModel(_session).ReminderGroups);
    }

    [Fact]
    public async Task AConflictedCopyIsShownReviewedAndMerged()
    {
        CreateVault();
        Add("Mail", "Zr4!uQ9@xL2#cV7$bN5%mK8^");
        var copyPath = Path.Combine(_dir, "v (Ann's conflicted copy 2026-12-15).kdbx");
        File.Copy(VaultPath, copyPath);
        using (var copy = Vault.Open(copyPath, Password))
        {
            copy.CreateEntryAtPath(new VaultEntry { Title = "Phone", GroupPath = "Web", Password = "Qw8#rT5!yU2@iO9$pA4%sD7^" });
            copy.Save();
        }

        var page = new RecommendationsViewModel(_session);
        var row = Assert.Single(page.ConflictedCopies);
        await page.ReviewAsync(row);
        Assert.True(row.IsReviewed);
        Assert.Null(_session.Unlocked!.Find("Web/Phone"));

        await page.MergeAsync(row);
        Assert.Empty(page.ConflictedCopies);
        Assert.False(File.Exists(copyPath));
        Reopen(VaultPath);
        Assert.NotNull(_session.Unlocked!.Find("Web/Phone"));
    }

    [Fact]
    public void TheKeyDerivationAdviceIsTaken()
    {
        var path = Path.Combine(_dir, "old.kdbx");
        var key = new CompositeKey();
        key.AddUserKey(new KcpPassword(Password));
        var db = new PwDatabase();
        db.New(IOConnectionInfo.FromPath(path), key);
        db.KdfParameters = KeePassInterop.KdfOf(new VaultKeyDerivation(KeyDerivationFunction.AesKdf, 1000, 0, 0));
        db.Save(null);
        using (var parts = new VaultKeyParts(System.Text.Encoding.UTF8.GetBytes(Password), null, null, null))
            Assert.Equal(UnlockOutcome.Opened, _session.Open(path, parts, out _));

        var page = new RecommendationsViewModel(_session);
        Assert.True(page.ShowsKeyDerivation);
        page.AskStrengthenCommand.Execute(null);
        page.StrengthenCommand.Execute(null);
        Assert.False(page.ShowsKeyDerivation);
        Assert.False(VaultKeyDerivation.Read(path)!.IsWeakerThanQualelias);
        Assert.Equal(KeyDerivationFunction.Argon2d, VaultKeyDerivation.Read(path)!.Function);
    }

    [Fact]
    public void KeysInNotesMoveAndALostTagIsRestored()
    {
        CreateVault();
        Add("Api", "Zr4!uQ9@xL2#cV7$bN5%mK8^", "OPENAI_API_KEY=sk-proj-abcdefghijklmnop1234\nGITHUB_TOKEN=ghp_16C7e42F292c6912E7710c838347Ae178B4a");
        _session.Write(vault => vault.AddTag(EntryName.Parse("Web/Api"), "env:shop:prod"), added => added);
        _session.Lock(VaultLockReason.Manual);
        var key = new CompositeKey();
        key.AddUserKey(new KcpPassword(Password));
        var db = new PwDatabase();
        db.Open(IOConnectionInfo.FromPath(VaultPath), key, null);
        db.RootGroup.GetEntries(true).First(entry => entry.Tags.Contains("env:shop:prod")).Tags.Clear();
        db.Save(null);
        Reopen(VaultPath);

        var page = new RecommendationsViewModel(_session);
        Assert.Equal(2, page.Recommendations.Count);
        page.SelectAllCommand.Execute(null);
        Assert.True(page.HasSelectedKeys);
        page.MoveSelectedCommand.Execute(null);
        Assert.Empty(page.Recommendations);

        var lost = Assert.Single(page.LostTags);
        lost.RestoreCommand.Execute(null);
        lost.ConfirmRestoreCommand.Execute(null);
        Assert.Empty(page.LostTags);
        Reopen(VaultPath);
        var entry = EntryName.Parse("Web/Api");
        Assert.Contains("env:shop:prod", _session.Unlocked!.Tags(entry)!);
        Assert.Equal(["GITHUB_TOKEN", "OPENAI_API_KEY"], _session.Unlocked!.Fields(entry)!.Select(field => field.Name).Order());
    }
}
