// Security recommendations through the Core's own classes: password findings grouped, a reminder
// due, a conflicted copy beside the vault found and merged, a lost project tag restored, a
// dismissal kept after reopening, the key-derivation advice applied, keys in notes moved to fields.
using KeePassLib;
using KeePassLib.Keys;
using KeePassLib.Serialization;
using Qualelia.Core;
using Qualelia.Core.Audit;
using Qualelia.Core.Internal;
using Qualelia.Core.Ownership;
using Qualelia.Core.Recommendations;

namespace Qualelia.Tests;

public sealed class RecommendationsTests : IDisposable
{
    private const string Password = "correct horse";
    private readonly string _dir = Directory.CreateTempSubdirectory("qualelia-recs-").FullName;

    public RecommendationsTests() => TestKeyDerivation.Cheap = true;

    public void Dispose() => Directory.Delete(_dir, true);

    private Vault Create()
    {
        var path = Path.Combine(_dir, "v.kdbx");
        using var claim = VaultClaim.Take(Path.Combine(_dir, "home"), path, OwnerKind.DesktopApp);
        Assert.Equal(VaultCreationOutcome.Created, VaultCreation.TryCreate(claim, path, Password, Password, null, out var vault, out var failure));
        return vault!;
    }

    private static Vault Reopen(Vault vault)
    {
        var path = vault.Path;
        vault.Dispose();
        return Vault.Open(path, Password);
    }

    private static VaultEntry Login(string title, string password) =>
        new() { Title = title, GroupPath = "Web", Kind = ItemKind.Login, Username = "ann", Password = password, Url = "https://example.org/login" };

    private static void Edit(string path, Action<PwDatabase> change)
    {
        var key = new CompositeKey();
        key.AddUserKey(new KcpPassword(Password));
        var db = new PwDatabase();
        db.Open(IOConnectionInfo.FromPath(path), key, null);
        change(db);
        db.Save(null);
    }

    [Fact]
    public void WeakReusedAndExpiredPasswordsAreGrouped()
    {
        using var vault = Create();
        vault.CreateEntryAtPath(Login("Mail", "abc"));
        vault.CreateEntryAtPath(Login("Shop", "T7#qLx!9vR2@mW5$zK8&pN3^"));
        vault.CreateEntryAtPath(Login("Bank", "T7#qLx!9vR2@mW5$zK8&pN3^"));
        vault.CreateEntryAtPath(Login("Old", "Zr4!uQ9@xL2#cV7$bN5%mK8^"));
        var now = DateTimeOffset.UtcNow;
        vault.SetExpiry(EntryName.Parse("Web/Old"), now.AddDays(-1));

        var groups = PasswordHealthCheck.Scan(vault, now).GroupBy(finding => finding.Problem)
            .ToDictionary(group => group.Key, group => group.Select(finding => finding.Entry.Title).Order().ToList());

        Assert.Equal(["Mail"], groups[PasswordProblem.Weak]);
        Assert.Equal(["Bank", "Shop"], groups[PasswordProblem.Reused]);
        Assert.Equal(["Old"], groups[PasswordProblem.Expired]);
    }

    [Fact]
    public void AReminderIsDue()
    {
        using var vault = Create();
        // localhost compares on itself, so the page is found without the public suffix list.
        vault.CreateEntryAtPath(Login("Mail", "Zr4!uQ9@xL2#cV7$bN5%mK8^") with { Url = "https://localhost:8443/login" });
        var now = DateTimeOffset.UtcNow;
        vault.SetExpiry(EntryName.Parse("Web/Mail"), now.AddDays(3));

        var due = Assert.Single(ItemReminderCheck.Scan(vault, now, 7));
        Assert.Equal(ReminderReason.ExpiresSoon, due.Reason);
        Assert.Equal(NewCredentialPageKind.ChangePassword, due.Page!.Kind);
        Assert.Equal("https://localhost:8443/.well-known/change-password", due.Page.Address.AbsoluteUri);
        Assert.Empty(ItemReminderCheck.Scan(vault, now, 1));
    }

    [Fact]
    public void AConflictedCopyBesideTheVaultIsFoundAndMerged()
    {
        var vault = Create();
        vault.CreateEntryAtPath(Login("Mail", "one"));
        vault.Save();
        var copyPath = Path.Combine(_dir, "v.sync-conflict-20261215-101500-ABCDEFG.kdbx");
        File.Copy(vault.Path, copyPath);
        using (var copy = Vault.Open(copyPath, Password))
        {
            copy.CreateEntryAtPath(Login("Added elsewhere", "two"));
            copy.Save();
        }

        var copies = new ConflictedCopies();
        copies.Look(vault);
        Assert.Equal(copyPath, Assert.Single(copies.Found));

        Assert.Equal(VaultMergeSaveOutcome.Unchanged, vault.MergeConflictedCopy(copyPath, false)!.Outcome);
        Assert.Null(vault.Find("Web/Added elsewhere"));
        Assert.Equal(VaultMergeSaveOutcome.Saved, vault.MergeConflictedCopy(copyPath, true)!.Outcome);
        using var reopened = Reopen(vault);
        Assert.NotNull(reopened.Find("Web/Added elsewhere"));
    }

    [Fact]
    public void ALostProjectTagIsRestored()
    {
        var vault = Create();
        vault.CreateEntryAtPath(Login("Db", "Zr4!uQ9@xL2#cV7$bN5%mK8^"));
        vault.AddTag(EntryName.Parse("Web/Db"), "env:shop:prod");
        vault.Save();
        var path = vault.Path;
        vault.Dispose();
        Edit(path, db => db.RootGroup.GetEntries(true).First(entry => entry.Tags.Contains("env:shop:prod")).Tags.Clear());

        using var reopened = Vault.Open(path, Password);
        var lost = Assert.Single(LostProjectTagCheck.Scan(reopened));
        Assert.Equal(("shop", "prod", true), (lost.Project, lost.Environment, lost.Protects));

        reopened.AddTag(lost.Entry, lost.Tag);
        Assert.Empty(LostProjectTagCheck.Scan(reopened));
        Assert.Contains("env:shop:prod", reopened.Tags(lost.Entry)!);
    }

    [Fact]
    public void ADismissalIsKeptAfterReopening()
    {
        var vault = Create();
        vault.CreateEntryAtPath(Login("Mail", "abc"));
        vault.Save();
        var finding = Assert.Single(PasswordHealthCheck.Scan(vault, DateTimeOffset.UtcNow));
        var home = Path.Combine(_dir, "home");
        var file = QualeliaHome.RecommendationsPath(home);
        RecommendationDismissals.Save(file, [new Dismissal(vault.Path, finding.EntryUuid, finding.Problem.ToString(), finding.Key)]);

        using var reopened = Reopen(vault);
        Assert.True(RecommendationDismissals.TryLoad(file, out var kept));
        var again = Assert.Single(PasswordHealthCheck.Scan(reopened, DateTimeOffset.UtcNow));
        Assert.Contains(kept, dismissal => dismissal.Entry == again.EntryUuid && dismissal.Key == again.Key);
    }

    [Fact]
    public void KeysInNotesMoveToFields()
    {
        var vault = Create();
        vault.CreateEntryAtPath(Login("Api", "Zr4!uQ9@xL2#cV7$bN5%mK8^") with
        {
            Notes = "staging box\nexport STRIPE_SECRET_KEY=sk_test_4eC39HqLyjWDarjtT1zdp7dc\nghp_16C7e42F292c6912E7710c838347Ae178B4a",
        });

        var keys = NoteKeyCheck.Scan(vault);
        Assert.Equal([("STRIPE_SECRET_KEY", NoteKeyKind.Assignment), ("GITHUB_TOKEN", NoteKeyKind.Token)],
            keys.Select(key => (key.Name, key.Kind)));
        foreach (var key in keys)
            Assert.Null(NoteKeyCheck.Move(vault, key));
        Assert.Equal(NoteKeyRefusalReason.NotesChanged, NoteKeyCheck.Move(vault, keys[0]));
        vault.Save();

        using var reopened = Reopen(vault);
        var name = EntryName.Parse("Web/Api");
        Assert.Equal("staging box", reopened.Find(name)!.Notes);
        Assert.All(reopened.Fields(name)!, field => Assert.True(field.IsProtected));
        var values = reopened.ReadEnvSnapshot().Entries.Single(entry => entry.Name == name).Values;
        Assert.Equal("sk_test_4eC39HqLyjWDarjtT1zdp7dc", values["STRIPE_SECRET_KEY"]);
        Assert.Empty(NoteKeyCheck.Scan(reopened));
    }
}
