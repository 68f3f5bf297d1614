// Import jobs through the Core's own classes: another app's export (LastPass CSV, KeePassXC CSV,
// 1Password CSV, Bitwarden JSON, a 1Password 1PUX built here) and a KeePass database made through Vault, each
// with two items landing in an unlocked vault; what is skipped is reported; a malformed file is
// refused with its reason; a KeePass database chosen in File › Import from Another App opens its
// own import in the shell, asks its password and lands its items; what an export leaves out wraps
// within the page.
using System.IO.Compression;
using Avalonia.Controls;
using Avalonia.VisualTree;
using Qualelia.App.ViewModels;
using Qualelia.Core;
using Qualelia.Core.Import;
using Qualelia.Core.Internal;
using Qualelia.Core.Ownership;

namespace Qualelia.Tests;

/// <summary>
/// xUnit builds a new instance for each test, so every test gets its own temporary directory, and
/// Dispose removes it when that test ends.
/// </summary>
public sealed class ImportTests : IDisposable
{
    /// <summary>
    /// The same password protects every vault created here and the source vaults the KeePass tests
    /// import, so KdbxImport.Open and Vault.Open both reuse it.
    /// </summary>
    private const string Password = "correct horse";
    private readonly string _dir = Directory.CreateTempSubdirectory("qualelia-import-").FullName;

    /// <summary>
    /// The constructor runs before each test, so the switch is set before any vault is created; it
    /// is static, which is why the assembly runs its tests one at a time.
    /// </summary>
    public ImportTests() => TestKeyDerivation.Cheap = true;

    /// <summary>
    /// The recursive delete also takes the claim's home directory, the vault files and any export
    /// files a test wrote.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Fixture files are read from a Data folder beside the test assembly.
    /// </summary>
    private static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);

    private Vault Create(string name)
    {
        var path = Path.Combine(_dir, name);
        // The claim is disposed when Create returns, after the vault file already exists.
        using var claim = VaultClaim.Take(Path.Combine(_dir, "home"), path, OwnerKind.DesktopApp);
        var outcome = VaultCreation.TryCreate(claim, path, Password, Password, null, out var vault, out var failure);
        // The failure text becomes the assertion message, so a refused creation shows its reason.
        Assert.True(outcome == VaultCreationOutcome.Created, failure);
        return vault!;
    }

    /// <summary>Imports the export at <paramref name="path"/> into a new vault, and reopens that vault from its file.</summary>
    private Vault Imported(string path, string format, out ExportPlan plan)
    {
        // The using also disposes the vault when an assertion below throws; on the normal path it
        // is disposed explicitly before the file is reopened.
        using var vault = Create("into.kdbx");
        using (var source = ExportImport.Open(path, ExportImport.Readers)!)
        {
            // Format names the reader that matched, and it also names the destination group, for
            // example "Imported from LastPass CSV/".
            Assert.Equal(format, source.Format);
            plan = source.Plan(vault, null);
            Assert.Null(plan.Refusal);
            // The vault's own Save is passed to Commit; every fixture holds exactly two items that
            // should land.
            var result = source.Commit(vault, plan, vault.Save);
            Assert.Equal(2, result.Entries);
            // The same file again collides with what it brought, and is kept beside it.
            var again = source.Plan(vault, null);
            Assert.All(again.Rows, row => Assert.Equal(ExportCollision.VaultItem, row.Collision));
        }
        // The path is read before Dispose, while the vault is still usable.
        var file = vault.Path;
        vault.Dispose();
        // Reopening from disk proves Commit saved the items instead of only holding them in
        // memory.
        return Vault.Open(file, Password);
    }

    /// <summary>
    /// Each row gives a fixture, its format name, the paths of its two items below the import
    /// group, and the text of the one loss it should report.
    /// </summary>
    [Theory]
    [InlineData("lastpass.csv", "LastPass CSV", "Personal/Mail", "Personal/Money/Bank", "folder Empty")]
    [InlineData("keepassxc.csv", "KeePassXC CSV", "Web/Mail", "Bank", "item Recycle Bin/Old")]
    [InlineData("onepassword.csv", "1Password CSV", "Mail", "Bank", "the row on line 4")]
    [InlineData("bitwarden.json", "Bitwarden JSON", "Personal/Mail", "Bank", "item Old")]
    public void ExportFileImportsItsTwoItemsAndReportsWhatItSkipped(string file, string format, string mail, string bank, string skipped)
    {
        using var vault = Imported(Data(file), format, out var plan);
        // For LastPass the items are looked up at "Imported from LastPass CSV/Personal/Mail" and
        // "Imported from LastPass CSV/Personal/Money/Bank".
        var into = "Imported from " + format + "/";
        Assert.Equal("pw1", vault.Find(into + mail)!.Password);
        Assert.Equal("ann", vault.Find(into + mail)!.Username);
        Assert.NotNull(vault.Find(into + bank));
        Assert.Equal(2, plan.Landing);
        // Only losses with a negative Index are matched here, and Part carries what was left out,
        // such as a folder, an item or a CSV row.
        Assert.Contains(plan.Losses, loss => loss.Index < 0 && loss.Part == skipped);
    }

    [Fact]
    public void OnePassword1PuxImportsItsTwoItems()
    {
        // The 1PUX export is built in the test as a zip whose only entry, export.data, holds the
        // JSON below.
        var path = Path.Combine(_dir, "export.1pux");
        // Both usings close before Imported runs, so the writer is flushed and the archive is
        // finished before the file is read.
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
        using (var data = new StreamWriter(zip.CreateEntry("export.data").Open()))
            data.Write("""
                {"accounts":[{"attrs":{"accountName":"Ann"},"vaults":[{"attrs":{"name":"Private"},"items":[
                  {"uuid":"a1","state":"active","categoryUuid":"001","overview":{"title":"Mail","url":"https://mail.example"},
                   "details":{"loginFields":[{"value":"ann","designation":"username","fieldType":"T","name":"username"},
                                             {"value":"pw1","designation":"password","fieldType":"P","name":"password"}]}},
                  {"uuid":"a2","state":"active","categoryUuid":"003","overview":{"title":"Bank"},"details":{"notesPlain":"ask for the manager"}},
                  {"uuid":"a3","state":"trashed","overview":{"title":"Old"}}]}]}]}
                """);
        // Items a1 and a2 are active and land; a3 has the state "trashed" and is reported as lost,
        // not imported.
        using var vault = Imported(path, "1Password 1PUX", out var plan);
        // The 1Password vault name "Private" becomes a group below the import group, while the
        // account name does not appear in the path.
        Assert.Equal("pw1", vault.Find("Imported from 1Password 1PUX/Private/Mail")!.Password);
        // The item with category "003" keeps its notesPlain text as the item's Notes.
        Assert.Equal("ask for the manager", vault.Find("Imported from 1Password 1PUX/Private/Bank")!.Notes);
        Assert.Contains(plan.Losses, loss => loss.Part == "item Old");
    }

    [Fact]
    public void MalformedExportsAreRefusedWithTheirReason()
    {
        var refused = Assert.Throws<VaultException>(() => ExportImport.Open(Data("lastpass-malformed.csv"), ExportImport.Readers));
        // The message names the file, the format it was read as, and the line where the quoted
        // field opened.
        Assert.Equal("lastpass-malformed.csv is not a LastPass CSV export qualelia reads: a quoted field opened on line 2 is never closed", refused.Message);

        var path = Path.Combine(_dir, "empty.1pux");
        // The archive holds only an empty export.attributes entry, so export.data is absent.
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            zip.CreateEntry("export.attributes");
        refused = Assert.Throws<VaultException>(() => ExportImport.Open(path, ExportImport.Readers));
        // Contains is used here, so the start of this message is not pinned by the test.
        Assert.Contains("is not a 1Password 1PUX export qualelia reads: it holds no export.data", refused.Message);
    }

    [Fact]
    public void KeePassDatabaseImportsItsTwoItemsAndSkipsItsRecycleBin()
    {
        string sourcePath;
        using (var source = Create("source.kdbx"))
        {
            source.CreateEntryAtPath(new VaultEntry { Title = "Mail", GroupPath = "Web", Username = "ann", Password = "pw1" });
            source.CreateEntryAtPath(new VaultEntry { Title = "Bank", Username = "ann", Password = "pw2" });
            source.CreateEntryAtPath(new VaultEntry { Title = "Old", GroupPath = "Web", Password = "pw3" });
            // Recycling moves Old into the source's Recycle Bin group, which the import is
            // expected to skip.
            Assert.Equal(DeletionOutcome.Recycled, source.RemoveEntry("Web/Old"));
            source.Save();
            sourcePath = source.Path;
        }
        // A plain text file with a .kdbx name must be refused with its own message.
        File.WriteAllText(Path.Combine(_dir, "damaged.kdbx"), "not a database");
        var refused = Assert.Throws<VaultException>(() => KdbxImport.Open(Path.Combine(_dir, "damaged.kdbx"), Password));
        Assert.Equal("damaged.kdbx cannot be imported: the file is not a KeePass database.", refused.Message);
        // A wrong password raises a different exception from a damaged file.
        Assert.Throws<InvalidMasterPasswordException>(() => KdbxImport.Open(sourcePath, "wrong"));

        var import = KdbxImport.Open(sourcePath, Password);
        using var vault = Create("into.kdbx");
        // With a null argument, items land under a group named after the source file, which is why
        // the checks below read "source/Web/Mail".
        var plan = import.Plan(null);
        // There is one row for Web (Mail) and one for the root (Bank); the Recycle Bin is not a
        // row and is reported by Skipped instead.
        Assert.Equal([1, 1], plan.Rows.Select(row => row.EntryCount));
        // An empty target vault raises no problems for this plan.
        Assert.Empty(import.Problems(vault, plan));
        Assert.Contains(import.Skipped(plan), skip => skip.SourceGroup == "Recycle Bin" && skip.EntryCount == 1);
        var result = import.Commit(vault, plan, vault.Save);
        Assert.Equal(2, result.Entries);
        using var reopened = Vault.Open(vault.Path, Password);
        Assert.Equal("pw1", reopened.Find("source/Web/Mail")!.Password);
        Assert.Equal("pw2", reopened.Find("source/Bank")!.Password);
        Assert.Null(reopened.Find("source/Web/Old"));
    }

    [Fact]
    public void KeePassRowTurnedOffInTheGridIsSkipped()
    {
        string sourcePath;
        using (var source = Create("source.kdbx"))
        {
            source.CreateEntryAtPath(new VaultEntry { Title = "Mail", GroupPath = "Web", Password = "pw1" });
            source.CreateEntryAtPath(new VaultEntry { Title = "Bank", GroupPath = "Money", Password = "pw2" });
            source.Save();
            sourcePath = source.Path;
        }
        var import = KdbxImport.Open(sourcePath, Password);
        // Each plan row is wrapped the way the grid shows it, and the callback does nothing here.
        var rows = import.Plan("Old").Rows.Select(row => new ImportRowViewModel(row, () => { })).ToList();
        rows.Single(row => row.SourceGroup == "Money").Include = false;
        // Giving Web the destination "Web" puts Mail at "Web/Mail" in the target, as asserted
        // below, instead of under Old.
        rows.Single(row => row.SourceGroup == "Web").Destination = "Web";
        // The plan is rebuilt from each view model's Row, so the Include and Destination edits
        // reach Skipped and Commit through it.
        var plan = new ImportPlan([.. rows.Select(row => row.Row)], "Old");

        using var vault = Create("into.kdbx");
        // The row that was turned off is reported as a skip of its group with its one entry.
        Assert.Equal([new ImportSkip("Money", 1)], import.Skipped(plan));
        Assert.Equal(1, import.Commit(vault, plan, vault.Save).Entries);
        Assert.Equal("pw1", vault.Find("Web/Mail")!.Password);
        // Bank would have landed at "Old/Money/Bank", and its absence shows the excluded row was
        // left out.
        Assert.Null(vault.Find("Old/Money/Bank"));
    }

    [Fact]
    public async Task KeePassDatabaseChosenInTheShellIsImportedWithItsPassword()
    {
        using var session = new Qualelia.App.Session.AppVaultSession(Path.Combine(_dir, "home"));
        // The target vault is created and unlocked in the session; the creation outcome is not
        // checked here.
        session.Create(Path.Combine(_dir, "into.kdbx"), Password, Password, null, out _);
        var (skipped, imported) = await Headless.Run(() =>
        {
            // ChooseImportFile returns the path of the keepass.kdbx fixture, so ImportCommand
            // opens it without any dialog.
            var shell = new ShellViewModel(session, _ => { }) { ChooseImportFile = () => Task.FromResult<string?>(Data("keepass.kdbx")) };
            shell.ImportCommand.Execute(null);
            // KeePassImporting is read straight after Execute, with no await in between.
            var import = shell.KeePassImporting!;
            // The fixture's password "kp" is typed one character at a time into the password
            // field.
            foreach (var c in "kp") import.Password.Type(c);
            import.OpenCommand.Execute(null);
            import.ConfirmCommand.Execute(null);
            return (import.Skipped, import.ImportedText);
        });
        // The texts are read on the UI thread and compared after Run returns.
        Assert.Equal("Not imported: Recycle Bin (1 item).", skipped);
        Assert.Equal("Imported 2 items from keepass.kdbx.", imported);
        // Items land under a group named after the file, "keepass".
        Assert.Equal("pw1", session.Unlocked!.Find("keepass/Web/Mail")!.Password);
    }

    [Fact]
    public async Task WhatIsLeftOutWrapsWithinThePage()
    {
        using var session = new Qualelia.App.Session.AppVaultSession(Path.Combine(_dir, "home"));
        session.Create(Path.Combine(_dir, "into.kdbx"), Password, Password, null, out _);
        // RunAsync keeps the dispatcher running while ExecuteAsync is awaited, which Run would not
        // do.
        var (right, width) = await Headless.RunAsync(async () =>
        {
            var shell = new ShellViewModel(session, _ => { }) { ChooseImportFile = () => Task.FromResult<string?>(Data("keepassxc.csv")) };
            await shell.ImportCommand.ExecuteAsync(null);
            var window = new Window { Content = new Qualelia.App.Views.ExportImportView { DataContext = shell.Importing }, Width = 800, Height = 600 };
            window.Show();
            // The losses sit inside the single Expander, which must be open for their text to be
            // laid out.
            window.GetVisualDescendants().OfType<Expander>().Single().IsExpanded = true;
            window.UpdateLayout();
            // The reason text is the one mentioning the recycle bin, which comes from the item
            // keepassxc.csv leaves out.
            var what = window.GetVisualDescendants().OfType<TextBlock>().Single(text => text.Text?.Contains("recycle bin") == true);
            // Translating the block's top-right corner into window coordinates gives the X of its
            // right edge.
            var edge = Avalonia.VisualExtensions.TranslatePoint(what, new Avalonia.Point(what.Bounds.Width, 0), window)!.Value.X;
            window.Close();
            return (edge, window.Width);
        });
        // A right edge within the 800-wide window shows that the long reason wrapped instead of
        // running past the page.
        Assert.True(right <= width, $"the reason ends at {right} in a {width} window");
    }
}
