// Vault jobs through the Core's own classes: create and reopen, keys, item lifecycle, history,
// attachments, merging two saves, checkpoints, and the KDF a written file names.
using System.Security.Cryptography;
using KeePassLib.Keys;
using Qualelia.Core;
using Qualelia.Core.Internal;
using Qualelia.Core.Ownership;

namespace Qualelia.Tests;

public sealed class VaultTests : IDisposable
{
    /// <summary>
    /// One password for every vault here, so Create, Reopen and the direct opens agree.
    /// </summary>
    private const string Password = "correct horse";
    private readonly string _dir = Directory.CreateTempSubdirectory("qualelia-vault-").FullName;

    /// <summary>
    /// Set in the instance constructor, so it is switched on before each test.
    /// </summary>
    public VaultTests() => TestKeyDerivation.Cheap = true;

    public void Dispose() => Directory.Delete(_dir, true);

    private string PathOf(string name) => Path.Combine(_dir, name);

    /// <summary>
    /// Takes a desktop-app claim under a home folder inside the test directory and creates the
    /// vault. The claim is released on return, while the vault stays open for the caller. The
    /// failure text becomes the assertion message.
    /// </summary>
    private Vault Create(string name = "v.kdbx", string? keyfile = null)
    {
        var path = PathOf(name);
        using var claim = VaultClaim.Take(Path.Combine(_dir, "home"), path, OwnerKind.DesktopApp);
        var outcome = VaultCreation.TryCreate(claim, path, Password, Password, keyfile, out var vault, out var failure);
        Assert.True(outcome == VaultCreationOutcome.Created, failure);
        return vault!;
    }

    /// <summary>
    /// Disposes the vault first, then opens the same path with the password and optional key file.
    /// Callers must not use the passed vault afterwards.
    /// </summary>
    private static Vault Reopen(Vault vault, string? keyfile = null)
    {
        var path = vault.Path;
        vault.Dispose();
        return Vault.Open(path, Password, keyfile);
    }

    private static VaultEntry Login(string title, string password = "s3cret") =>
        new() { Title = title, GroupPath = "Web", Username = "ann", Password = password, Url = "https://example.org" };

    [Fact]
    public void CreatedVaultReopensWithItsPasswordAndRefusesAnother()
    {
        var vault = Create();
        vault.CreateEntryAtPath(Login("Mail"));
        vault.Save();
        // The saved file carries owner read and write only, with no group or other bits.
        Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(vault.Path));
        using var reopened = Reopen(vault);
        Assert.Equal("s3cret", reopened.Find("Web/Mail")!.Password);

        Assert.Throws<InvalidMasterPasswordException>(() => Vault.Open(reopened.Path, "wrong"));
        // A copy cut to its first 200 bytes must fail with some VaultException. ThrowsAny also
        // accepts derived types.
        File.WriteAllBytes(PathOf("damaged.kdbx"), [.. File.ReadAllBytes(reopened.Path).Take(200)]);
        Assert.ThrowsAny<VaultException>(() => Vault.Open(PathOf("damaged.kdbx"), Password));
    }

    [Fact]
    public void AKdbx31VaultOpens()
    {
        // A fixture vault in the older KDBX 3.1 format, read from the Data folder beside the test
        // binaries.
        using var vault = Vault.Open(Path.Combine(AppContext.BaseDirectory, "Data", "kdbx31.kdbx"), "kp31");
        var mail = Assert.Single(vault.ReadEntries());
        Assert.Equal(("Mail", "ann", "s3cret-31"), (mail.Title, mail.Username, mail.Password));
    }

    [Fact]
    public void KeyfilesOpenTheVault()
    {
        var xml = PathOf("xml.keyx");
        // Two kinds of key file go through the same loop: an XML one from KcpKeyFile.Create and a
        // raw file of 32 random bytes.
        KcpKeyFile.Create(xml, null);
        var plain = PathOf("plain.key");
        File.WriteAllBytes(plain, RandomNumberGenerator.GetBytes(32));

        foreach (var keyfile in new[] { xml, plain })
        {
            var vault = Create(Path.GetFileName(keyfile) + ".kdbx", keyfile);
            vault.Save();
            using var reopened = Reopen(vault, keyfile);
            Assert.NotNull(reopened.ReadEntries());
            // Once a key file is in use, the password alone is refused.
            Assert.Throws<InvalidMasterPasswordException>(() => Vault.Open(reopened.Path, Password));
            // Opening through VaultKeyParts with the key file's bytes must work as well as opening
            // by path.
            using var parts = new VaultKeyParts(System.Text.Encoding.UTF8.GetBytes(Password), File.ReadAllBytes(keyfile), null, null);
            using var fromParts = Vault.Open(reopened.Path, parts);
        }
    }

    [Fact]
    public void ItemIsAddedEditedTrashedRestoredAndDeleted()
    {
        var vault = Create();
        var name = new EntryName("Web", "Mail");
        vault.CreateEntryAtPath(Login("Mail"));
        vault.Save();
        // Each step is saved and reopened, so every check reads the file rather than memory.
        vault = Reopen(vault);
        Assert.NotNull(vault.Find(name));

        Assert.True(vault.UpdateEntry(name, vault.Find(name)! with { Username = "bob" }));
        vault.Save();
        vault = Reopen(vault);
        Assert.Equal("bob", vault.Find(name)!.Username);

        // RemoveEntry recycles the item: Find no longer sees it, but ReadEntries with includeTrash
        // still does.
        Assert.Equal(DeletionOutcome.Recycled, vault.RemoveEntry(name));
        vault.Save();
        vault = Reopen(vault);
        Assert.Null(vault.Find(name));
        // EntryName.Of takes the name the item has while in the trash, which RestoreEntry needs.
        var trashed = EntryName.Of(Assert.Single(vault.ReadEntries(includeTrash: true)));

        Assert.Equal(RestoreOutcome.Restored, vault.RestoreEntry(trashed));
        vault.Save();
        vault = Reopen(vault);
        Assert.Equal("bob", vault.Find(name)!.Username);

        // DeleteForGood removes the item outright, leaving nothing even in the trash.
        Assert.True(vault.DeleteForGood(name));
        vault.Save();
        using var last = Reopen(vault);
        Assert.Empty(last.ReadEntries(includeTrash: true));
    }

    [Fact]
    public void RevisionRestoresAnOldPassword()
    {
        var vault = Create();
        var name = new EntryName("Web", "Mail");
        vault.CreateEntryAtPath(Login("Mail", "first"));
        Assert.True(vault.UpdateEntry(name, vault.Find(name)! with { Password = "second" }));
        vault.Save();
        vault = Reopen(vault);

        // The one update left one revision, at index 0, holding "first". RestoreRevision(name, 0)
        // makes it current again.
        Assert.Equal("first", vault.ReadHistory(name)![0].Fields.Password);
        Assert.True(vault.RestoreRevision(name, 0));
        vault.Save();
        using var reopened = Reopen(vault);
        Assert.Equal("first", reopened.Find(name)!.Password);
    }

    [Fact]
    public void AttachmentRoundTrips()
    {
        var vault = Create();
        var name = new EntryName("Web", "Mail");
        vault.CreateEntryAtPath(Login("Mail"));
        var content = RandomNumberGenerator.GetBytes(3000);
        // The attachment is 3000 random bytes, so the size and the saved copy can be checked
        // exactly.
        Assert.True(vault.AddAttachment(name, "cert.pem", new MemoryStream(content), out _));
        vault.Save();
        using var reopened = Reopen(vault);

        Assert.Equal(3000, Assert.Single(reopened.Attachments(name)!).Size);
        var copy = PathOf("out.pem");
        Assert.Equal(AttachmentSaveOutcome.Saved, reopened.SaveAttachment(name, "cert.pem", copy, out _));
        Assert.Equal(content, File.ReadAllBytes(copy));
    }

    [Fact]
    public void TwoSavesFromTwoCopiesMerge()
    {
        var vault = Create();
        vault.Save();
        var path = vault.Path;
        vault.Dispose();
        using var first = Vault.Open(path, Password);
        // Two independent opens of one file, each about to save its own change.
        using var second = Vault.Open(path, Password);

        first.CreateEntryAtPath(Login("One"));
        first.Save();
        second.CreateEntryAtPath(Login("Two"));
        // The first save changed the file since the second copy opened it, so the second save
        // throws and SaveState reports Conflict.
        Assert.Throws<VaultChangedOnDiskException>(second.Save);
        Assert.Equal(VaultSaveStatus.Conflict, second.SaveState().Status);

        // Merging the file on disk into the second copy and saving clears the conflict, and a
        // fresh open sees both entries.
        Assert.Equal(VaultMergeSaveOutcome.Saved, second.MergeConflictedCopy(path, true)!.Outcome);
        Assert.Equal(VaultSaveStatus.Saved, second.SaveState().Status);
        using var merged = Vault.Open(path, Password);
        Assert.NotNull(merged.Find("Web/One"));
        Assert.NotNull(merged.Find("Web/Two"));

        // Both change one item: the newer change is current, the other is kept in its history.
        // (KDBX keeps whole seconds, so the changes are a second apart.)
        var one = new EntryName("Web", "One");
        Thread.Sleep(1100);
        merged.UpdateEntry(one, merged.Find(one)! with { Password = "older" });
        merged.Save();
        Thread.Sleep(1100);
        second.UpdateEntry(one, second.Find("Web/One")! with { Password = "newer" });
        Assert.Throws<VaultChangedOnDiskException>(second.Save);
        var save = second.MergeConflictedCopy(path, true)!;
        // The merge report names the one item both copies changed.
        Assert.Equal(one, Assert.Single(save.Report!.Conflicts).Item);
        Assert.Equal("newer", second.Find(one)!.Password);
        Assert.Contains(second.ReadHistory(one)!, revision => revision.Fields.Password == "older");
    }

    [Fact]
    public void CheckpointRestores()
    {
        using var vault = Create();
        var name = new EntryName("Web", "Mail");
        vault.CreateEntryAtPath(Login("Mail", "before"));
        // The checkpoint lives in memory. Restore undoes both the password change and the new
        // entry without any save.
        var checkpoint = vault.Checkpoint();

        vault.UpdateEntry(name, vault.Find(name)! with { Password = "after" });
        vault.CreateEntryAtPath(Login("Other"));
        vault.Restore(checkpoint);

        Assert.Equal("before", vault.Find(name)!.Password);
        Assert.Null(vault.Find("Web/Other"));
    }

    [Fact]
    public void BackupRestores()
    {
        var vault = Create();
        var name = new EntryName("Web", "Mail");
        vault.CreateEntryAtPath(Login("Mail", "before"));
        vault.Save();
        // With a zero minimum age the backup is written. With one hour, the backup just made is
        // recent enough that this one is skipped.
        Assert.Equal(VaultBackupOutcome.Written, vault.Backup(TimeSpan.Zero, out _));
        Assert.Equal(VaultBackupOutcome.SkippedRecent, vault.Backup(TimeSpan.FromHours(1), out _));
        vault.UpdateEntry(name, vault.Find(name)! with { Password = "after" });
        vault.Save();

        // Restoring the single backup brings back "before". The report's Preserved path differs
        // from its Restored path.
        var report = vault.RestoreBackup(Assert.Single(vault.ReadBackups()));
        Assert.Equal("before", vault.Find(name)!.Password);
        Assert.NotEqual(report.Restored.Path, report.Preserved.Path);
        // The restored file keeps owner-only read and write.
        Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(vault.Path));
        using var reopened = Reopen(vault);
        Assert.Equal("before", reopened.Find(name)!.Password);
    }

    [Fact]
    public void WrittenFileNamesTheKdfItWasCreatedWith()
    {
        var vault = Create();
        vault.Save();
        vault.Dispose();

        var read = VaultKeyDerivation.Read(vault.Path);
        // with { } makes a copy of the record, and Equal compares records by value, so the file
        // must name exactly the settings in Qualelias.
        Assert.Equal(VaultKeyDerivation.Qualelias with { }, read);
        Assert.Equal(KeyDerivationFunction.Argon2d, read!.Function);
    }
}
