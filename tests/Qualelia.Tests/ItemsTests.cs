// Item jobs through the app's own view models over an unlocked vault: add from templates, search,
// sort, edit (an empty title refused), copy with the clipboard cleared when the countdown ends, trash,
// restore and delete for good, history, attachments through the window's picker, a TOTP code against
// RFC 6238 (asked for, refused, shown), the sidebar's counts after a change, another program's save
// merged, and the generator by characters and by words.
using Avalonia.VisualTree;
using Qualelia.App.Clipboard;
using Qualelia.App.Navigation;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.Core;
using Qualelia.Core.Internal;

namespace Qualelia.Tests;

/// <summary>
/// Every test gets a fresh temporary vault, session, in-memory clipboard and hand-moved clock; the
/// constructor builds them in the order each needs the one before, and Dispose releases them in
/// reverse.
/// </summary>
public sealed class ItemsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("qualelia-items-").FullName;
    private readonly AppVaultSession _session;
    private readonly TestClipboard _board = new();
    /// <summary>
    /// The clock starts 59 seconds after the Unix epoch, the moment the one-time-code tests compute
    /// their expected codes for.
    /// </summary>
    private readonly ManualClock _clock = new(DateTimeOffset.UnixEpoch.AddSeconds(59));
    private readonly ClipboardCountdown _clipboard;
    private readonly EntriesViewModel _items;

    public ItemsTests()
    {
        TestKeyDerivation.Cheap = true;
        // The session gets the manual clock as well, so time-stamped work in the vault follows it
        // too.
        _session = new AppVaultSession(Path.Combine(_dir, "home"), clock: _clock);
        var created = _session.Create(Path.Combine(_dir, "v.kdbx"), "correct horse", "correct horse", null, out var failure);
        Assert.True(created == VaultCreationOutcome.Created, failure);
        // The countdown's timer comes from the same clock, so only Advance can bring the clipboard
        // clear due.
        _clipboard = new ClipboardCountdown(_board, _clock);
        _items = new EntriesViewModel(_session, _clipboard, _clock);
    }

    /// <summary>
    /// The directory is deleted last, after the session holding the vault file has been disposed.
    /// </summary>
    public void Dispose()
    {
        _items.Dispose();
        _clipboard.Dispose();
        _session.Dispose();
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Add returns null on failure, in which case the helper throws with the view model's Error so
    /// the test shows why; otherwise Detail is the new item's pane.
    /// </summary>
    private EntryDetailViewModel AddLogin(string title = "GitHub", string password = "hunter2") =>
        _items.Add(ItemTemplate.Login, title, "ann", password, "https://github.com/login") is not null
            ? _items.Detail! : throw new InvalidOperationException(_items.Error);

    [Fact]
    public void AddsFromTwoTemplatesAndFindsByTitleUsernameAndUrl()
    {
        AddLogin();
        Assert.NotNull(_items.Add(ItemTemplate.Card, "Visa"));
        // An empty group in EntryName addresses an item at the vault's root.
        var card = _session.Unlocked!.Fields(new EntryName("", "Visa"))!;
        // The card template adds a protected Number field and tags the item "Credit Card".
        Assert.Contains(card, field => field.Name == "Number" && field.IsProtected);
        Assert.Contains("Credit Card", _session.Unlocked!.Tags(new EntryName("", "Visa"))!);

        // Each query hits only GitHub, through its title, its username and its URL in turn.
        foreach (var query in new[] { "git", "ann", "github.com/login" })
        {
            _items.Search = query;
            Assert.Equal("GitHub", Assert.Single(_items.Rows).Title);
        }
        _items.Search = "visa";
        Assert.Equal("Visa", Assert.Single(_items.Rows).Title);
        _items.Search = "nothing like it";
        Assert.Empty(_items.Rows);
        // A search that matches nothing offers to clear the search.
        Assert.True(_items.ListEmptyOffersClearSearch);
        _items.ClearSearchCommand.Execute(null);
        // Visa, added after GitHub, is listed first, so the default order is not by title.
        Assert.Equal(["Visa", "GitHub"], _items.Rows.Select(row => row.Title));
    }

    [Fact]
    public void EditRefusesAnEmptyTitleThenSavesFieldsAndTags()
    {
        var detail = AddLogin();
        detail.BeginEditCommand.Execute(null);
        var edit = detail.Edit!;
        // A title of spaces only counts as empty and is refused.
        edit.Title = "  ";
        Assert.False(edit.Save());
        Assert.Equal("An item needs a title.", edit.Error);

        edit.Title = "GitHub work";
        edit.Username = "bob";
        var pin = edit.AddField();
        pin.Name = "PIN";
        // The field's value is typed one character at a time, as a user would enter it.
        foreach (var c in "1234") pin.Value.Type(c);
        edit.TagDraft = "work";
        edit.AddTagCommand.Execute(null);
        Assert.True(edit.Save(), edit.Error);

        var name = new EntryName("", "GitHub work");
        Assert.Equal("bob", _session.Unlocked!.Find(name)!.Username);
        Assert.Equal("1234", _session.Unlocked!.Fields(name)!.Single(field => field.Name == "PIN").Value);
        Assert.Contains("work", _session.Unlocked!.Tags(name)!);
        // The list's selection follows the rename.
        Assert.Equal("GitHub work", _items.Selected!.Title);
    }

    [Fact]
    public async Task CopiedPasswordLeavesTheClipboardWhenTheCountdownEnds()
    {
        // The countdown starts when the copy is made, at 59 s on the manual clock.
        var detail = AddLogin(password: "s3cret-pass");
        await detail.CopyPasswordCommand.ExecuteAsync(null);
        Assert.Equal("s3cret-pass", _board.Text);
        Assert.True(_clipboard.IsCounting);
        // 14 seconds on, the password is still there.
        _clock.Advance(TimeSpan.FromSeconds(14));
        Assert.Equal("s3cret-pass", _board.Text);
        // One more second makes 15 in total, and the countdown clears the clipboard.
        _clock.Advance(TimeSpan.FromSeconds(1));
        Assert.Null(_board.Text);
        Assert.False(_clipboard.IsCounting);

        // A copy made by someone else meanwhile is not ours to clear.
        await detail.CopyPasswordCommand.ExecuteAsync(null);
        await _board.SetTextAsync("mine");
        _clock.Advance(TimeSpan.FromSeconds(15));
        Assert.Equal("mine", _board.Text);
    }

    [Fact]
    public void TrashRestoresDeletesForGoodAndEmpties()
    {
        AddLogin("One");
        AddLogin("Two");
        AddLogin("Three");
        _items.Selected = _items.Rows.Single(row => row.Title == "One");
        _items.DeleteCommand.Execute(null);
        Assert.DoesNotContain(_items.Rows, row => row.Title == "One");

        // The trash reads its rows when it is constructed, and later changes need Read before they
        // show.
        var trash = new TrashViewModel(_session);
        trash.Selected = Assert.Single(trash.Rows);
        trash.RestoreCommand.Execute(null);
        Assert.True(trash.IsEmpty, trash.Error);
        // The items list does not pick up the restore by itself, so it is refreshed here.
        _items.Refresh();
        Assert.Contains(_items.Rows, row => row.Title == "One");

        _items.Selected = _items.Rows.Single(row => row.Title == "One");
        _items.DeleteCommand.Execute(null);
        trash.Read();
        trash.Selected = trash.Rows.Single();
        // Purging takes two steps: AskPurge raises the confirmation and Purge deletes for good.
        trash.AskPurgeCommand.Execute(null);
        Assert.True(trash.IsConfirmingPurge);
        trash.PurgeCommand.Execute(null);
        Assert.True(trash.IsEmpty);
        // An item still titled One, even in the trash, would have a Uuid that maps to a name;
        // "none" is used when no such item exists, and null is expected either way.
        Assert.Null(_session.Unlocked!.EntryNameOf(_session.Unlocked!.ReadEntries(true).FirstOrDefault(e => e.Title == "One")?.Uuid ?? "none"));

        foreach (var title in new[] { "Two", "Three" })
        {
            _items.Selected = _items.Rows.Single(row => row.Title == title);
            _items.DeleteCommand.Execute(null);
        }
        trash.Read();
        Assert.Equal(2, trash.Rows.Count);
        trash.EmptyCommand.Execute(null);
        Assert.True(trash.IsEmpty);
        // Even with the trash included, no entry is left.
        Assert.Empty(_session.Unlocked!.ReadEntries(includeTrash: true));
    }

    [Fact]
    public void TheTrashListsTheItemDeletedLastFirstWithWhenItWasDeleted()
    {
        // Bravo is added first and Alpha second, but Alpha is deleted first, so a list ordered by
        // deletion puts Bravo, the last deleted, at the top.
        AddLogin("Bravo");
        AddLogin("Alpha");
        foreach (var title in new[] { "Alpha", "Bravo" })
        {
            _items.Selected = _items.Rows.Single(row => row.Title == title);
            _items.DeleteCommand.Execute(null);
        }
        var trash = new TrashViewModel(_session);
        Assert.Equal(["Bravo", "Alpha"], trash.Rows.Select(row => row.Title));
        // The deletion time text of the first row must not contain the word "Changed".
        Assert.DoesNotContain("Changed", trash.Rows[0].DeletedWhen);
    }

    [Fact]
    public void UndoBringsBackTheItemJustDeleted()
    {
        AddLogin();
        // No row is picked first; the item AddLogin just created is the one deleted.
        _items.DeleteCommand.Execute(null);
        Assert.Empty(_items.Rows);
        Assert.True(_items.CanUndo);
        _items.UndoCommand.Execute(null);
        Assert.Equal("GitHub", Assert.Single(_items.Rows).Title);
    }

    [Fact]
    public void AnOlderRevisionComesBack()
    {
        var detail = AddLogin();
        detail.BeginEditCommand.Execute(null);
        var edit = detail.Edit!;
        edit.Username = "bob";
        edit.TagDraft = "work";
        edit.AddTagCommand.Execute(null);
        Assert.True(edit.Save(), edit.Error);
        Assert.Equal("bob", detail.Username);

        // One save keeps one revision, whatever it changed.
        var revision = Assert.Single(detail.History.Rows);
        // The revision is flagged as differing in the username, the field the save changed.
        Assert.True(revision.UsernameDiffers);
        detail.History.Selected = revision;
        detail.History.RestoreCommand.Execute(null);
        // Restoring brings "ann" back both in the pane and in the vault.
        Assert.Equal("ann", detail.Username);
        Assert.Equal("ann", _session.Unlocked!.Find(detail.Name)!.Username);
    }

    [Fact]
    public async Task AttachmentIsAddedThroughTheWindowsPickerSavedOutTheSameAndRemoved()
    {
        var file = Path.Combine(_dir, "recovery.bin");
        // Random bytes make the byte-for-byte comparison after saving out meaningful.
        var content = System.Security.Cryptography.RandomNumberGenerator.GetBytes(3000);
        await File.WriteAllBytesAsync(file, content);
        // The picker answers the save-destination question with out.bin and the attachment
        // question with the file written above.
        var picker = new TestPicker(Path.Combine(_dir, "out.bin"), file);
        using var shell = new ShellViewModel(_session) { Picker = picker };
        Assert.NotNull(shell.Items.Add(ItemTemplate.Login, "GitHub"));
        var attachments = shell.Items.Detail!.Attachments;
        // AddCommand asks the shell's picker for a file and attaches what it returns.
        await attachments.AddCommand.ExecuteAsync(null);
        var row = Assert.Single(attachments.Rows);
        Assert.Equal("recovery.bin", row.Name);

        // SaveCommand asks the picker for a destination and writes the attachment to out.bin.
        await row.SaveCommand.ExecuteAsync(null);
        Assert.Equal(content, await File.ReadAllBytesAsync(picker.Destination));
        // The saved file may be read and written by its owner only; File.GetUnixFileMode is not
        // supported on Windows, so this check needs a Unix-like system.
        Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(picker.Destination));

        row.RemoveCommand.Execute(null);
        // Removal takes a confirmation before the attachment goes.
        attachments.ConfirmRemoveCommand.Execute(null);
        Assert.Empty(attachments.Rows);
        Assert.Empty(_session.Unlocked!.Attachments(shell.Items.Detail!.Name)!);
    }

    [Fact]
    public async Task OneTimeCodeMatchesRfc6238()
    {
        var detail = AddLogin();
        // RFC 6238's SHA-1 secret "12345678901234567890" in base32; at T = 59 s the 8-digit code is
        // 94287082, so the 6-digit one is 287082.
        Assert.True(detail.SetTotp("GEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQ"), _items.Error);
        Assert.NotNull(detail.Totp);
        Assert.Equal("287082", detail.ReadTotpCode());
        // Copying the code puts it on the test clipboard.
        await detail.Totp!.CopyCommand.ExecuteAsync(null);
        Assert.Equal("287082", _board.Text);
    }

    [Fact]
    public async Task AddOneTimeCodeRefusesTextThatIsNoSetupAndThePaneShowsTheStoredCode()
    {
        var detail = AddLogin();
        detail.BeginSetTotpCommand.Execute(null);
        // Text that is neither a key nor a setup link is typed into the draft and then refused.
        foreach (var c in "not a key!") detail.TotpDraft!.Type(c);
        detail.SaveTotpCommand.Execute(null);
        Assert.NotNull(_items.Error);
        // After the refusal the setup panel stays open and no code is stored.
        Assert.True(detail.IsSettingTotp);
        Assert.Null(detail.Totp);

        detail.TotpDraft!.Clear();
        // The same secret is given this time as an otpauth link, which is accepted.
        foreach (var c in "otpauth://totp/GitHub?secret=GEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQ") detail.TotpDraft.Type(c);
        detail.SaveTotpCommand.Execute(null);
        Assert.Null(_items.Error);
        var shown = await Headless.Run(() =>
        {
            var window = new Avalonia.Controls.Window { Content = new Qualelia.App.Views.EntriesView { DataContext = _items } };
            window.Show();
            // The code sits in a RevealedValue named TotpCode, and Toggle shows it so its
            // TextBlock child holds the digits.
            var code = window.FindDescendantNamed<Qualelia.App.Controls.RevealedValue>("TotpCode")!;
            code.Toggle();
            var text = ((Avalonia.Controls.TextBlock)code.Child!).Text;
            window.Close();
            return text;
        });
        // RFC 6238's SHA-1 secret at T = 59 s, as in OneTimeCodeMatchesRfc6238.
        Assert.Equal("287082", shown);
    }

    [Fact]
    public void GeneratesByCharactersAndByWords()
    {
        // With symbols turned off, 24 characters are drawn from letters and digits only, as the
        // check below expects.
        var options = new GeneratorViewModel { Length = 24, UseSymbols = false };
        using var field = new SecretField(_clipboard);
        field.Generate(options.Recipe!.Value);
        var password = field.Compose()!;
        Assert.Equal(24, password.Length);
        Assert.All(password, c => Assert.True(char.IsAsciiLetterOrDigit(c)));
        Assert.True(field.IsGenerated);

        // In word mode, five words joined by "." are expected, each six lowercase letters.
        options.IsWords = true;
        options.WordCount = 5;
        options.Separator = ".";
        field.Generate(options.Recipe!.Value);
        var words = field.Compose()!.Split('.');
        Assert.Equal(5, words.Length);
        Assert.All(words, word => Assert.Matches("^[a-z]{6}$", word));

        // Letters and digits are now off, and symbols have been off since the start, so character
        // mode has no characters to use; Recipe becomes null and Error says why.
        options.UseLetters = options.UseDigits = false;
        options.IsCharacters = true;
        Assert.Null(options.Recipe);
        Assert.NotNull(options.Error);
    }

    [Fact]
    public async Task TheItemsScreenListsAndShowsTheChosenItem()
    {
        AddLogin();
        var shown = await Headless.Run(() =>
        {
            var window = new Avalonia.Controls.Window { Content = new Qualelia.App.Views.EntriesView { DataContext = _items } };
            window.Show();
            var rows = window.FindDescendantNamed<Avalonia.Controls.ListBox>("Rows");
            var title = window.FindDescendantNamed<Avalonia.Controls.TextBlock>("DetailTitle")?.Text;
            window.Close();
            return (rows?.ItemCount, title);
        });
        Assert.Equal((1, "GitHub"), shown);
    }

    /// <summary>Opens <paramref name="window"/>'s sort menu and picks the choice headed <paramref name="header"/>.</summary>
    private static void PickSort(Avalonia.Controls.Window window, string header)
    {
        var sort = window.FindDescendantNamed<Avalonia.Controls.Button>("SortMenu")!;
        // Showing the flyout puts its menu items into the visual tree, so they can be found by
        // header.
        sort.Flyout!.ShowAt(sort);
        var choice = window.GetVisualDescendants().OfType<Avalonia.Controls.MenuItem>().Single(item => item.Header as string == header);
        // The item's command runs directly with its parameter, which is what clicking it would do.
        choice.Command!.Execute(choice.CommandParameter);
    }

    [Fact]
    public async Task TheSortMenuOrdersTheListByUsername()
    {
        // Usernames run opposite to titles (Alpha/zoe, Bravo/amy), so sorting by username puts
        // Bravo first.
        Assert.NotNull(_items.Add(ItemTemplate.Login, "Alpha", "zoe"));
        Assert.NotNull(_items.Add(ItemTemplate.Login, "Bravo", "amy"));
        var order = await Headless.Run(() =>
        {
            var window = new Avalonia.Controls.Window { Content = new Qualelia.App.Views.EntriesView { DataContext = _items } };
            window.Show();
            PickSort(window, "Username");
            window.Close();
            // The rows are read inside Run, on the UI thread, after the sort has been applied.
            return _items.Rows.Select(row => row.Title).ToList();
        });
        Assert.Equal(["Bravo", "Alpha"], order);
    }

    [Fact]
    public async Task TheTrashScreenListsADeletedItem()
    {
        AddLogin();
        _items.DeleteCommand.Execute(null);
        var trash = new TrashViewModel(_session);
        var count = await Headless.Run(() =>
        {
            var window = new Avalonia.Controls.Window { Width = 900, Height = 600, Content = new Qualelia.App.Views.TrashView { DataContext = trash } };
            window.Show();
            var rows = window.FindDescendantNamed<Avalonia.Controls.ListBox>("TrashRows")?.ItemCount;
            // Its sort menu opens, and a choice orders the list.
            PickSort(window, "Title");
            window.Close();
            return (rows, trash.Table.SortText);
        });
        Assert.Equal((1, "trash:title:asc"), count);
    }

    [Fact]
    public async Task QuickSearchFindsAnItemAndCopiesItsPassword()
    {
        AddLogin(password: "quick-one");
        // The chord text parses into the Control and Alt modifiers with the key K.
        Assert.Equal(new Qualelia.App.GlobalShortcuts.GlobalChord(
                Qualelia.App.GlobalShortcuts.ChordModifiers.Control | Qualelia.App.GlobalShortcuts.ChordModifiers.Alt, Qualelia.App.GlobalShortcuts.ChordKey.K),
            Qualelia.App.GlobalShortcuts.GlobalChord.Parse("Ctrl+Alt+K"));
        var closed = false;
        // Quick search gets its own items view model over the same session and clipboard, and its
        // close callback records that it was called.
        var quick = new QuickSearchViewModel(new EntriesViewModel(_session, _clipboard, _clock), _clipboard, _ => "v", () => closed = true, (_, _) => { });
        var listed = await Headless.Run(() =>
        {
            var window = new Qualelia.App.Views.QuickSearchWindow(quick);
            window.Show();
            quick.Search = "github";
            var rows = window.FindDescendantNamed<Avalonia.Controls.ListBox>("QuickSearchResults")?.ItemCount;
            window.Close();
            return rows;
        });
        Assert.Equal(1, listed);
        // Copying a password also closes the quick search window, as the flag shows.
        await quick.CopyPasswordAsync();
        Assert.Equal("quick-one", _board.Text);
        Assert.True(closed);
    }

    [Fact]
    public async Task QuickSearchCopiesTheRowTheArrowsChose()
    {
        AddLogin("GitHub two", "second");
        AddLogin("GitHub one", "first");
        var quick = new QuickSearchViewModel(new EntriesViewModel(_session, _clipboard, _clock), _clipboard, _ => "v", () => { }, (_, _) => { });
        quick.Search = "github";
        // With "GitHub one" first among the matches, one step down chooses "GitHub two", whose
        // password is "second".
        quick.MoveChoice(1);
        await quick.CopyPasswordAsync();
        Assert.Equal("second", _board.Text);
    }

    [Fact]
    public async Task TheShellShowsTheItemsAndTheTrash()
    {
        AddLogin();
        var shown = await Headless.Run(() =>
        {
            var shell = new ShellViewModel(_session);
            var window = new Avalonia.Controls.Window { Width = 1100, Height = 700, Content = new Qualelia.App.Views.ShellView { DataContext = shell } };
            window.Show();
            var items = window.FindDescendantNamed<Avalonia.Controls.ListBox>("Rows")?.ItemCount;
            // Switching Current to the trash swaps the shell's content, and UpdateLayout is called
            // so the TrashView is in the tree before it is looked up.
            shell.Current = Qualelia.App.Navigation.Destinations.Of(Qualelia.App.Navigation.DestinationKind.Trash);
            window.UpdateLayout();
            var trash = window.FindDescendantNamed<Avalonia.Controls.ListBox>("TrashRows") is not null;
            window.Close();
            return (items, trash);
        });
        Assert.Equal((1, true), shown);
    }

    [Fact]
    public async Task TheRailStacksItsPlacesWithTheAgentsDotAndACountBadge()
    {
        var shown = await Headless.Run(() =>
        {
            var shell = new ShellViewModel(_session);
            var window = new Avalonia.Controls.Window { Width = 1100, Height = 700, Content = new Qualelia.App.Views.ShellView { DataContext = shell } };
            window.Show();
            // The count is set after the window is shown, so the badge has to appear through a
            // live update.
            shell.Rail[0].Count = "3";
            window.UpdateLayout();
            var rail = window.FindDescendantNamed<Avalonia.Controls.ListBox>("RailNav")!;
            var panel = rail.ItemsPanelRoot;
            // Exactly one visible agents dot is expected in the rail.
            var dots = rail.GetVisualDescendants().OfType<Avalonia.Controls.Border>().Count(dot => dot.Name == "RailAgentsDot" && dot.IsEffectivelyVisible);
            var badge = rail.GetVisualDescendants().OfType<Avalonia.Controls.Border>().Single(b => b.Name == "RailBadge" && b.IsEffectivelyVisible);
            // The tooltip is read from the first panel inside the first rail entry, which is
            // expected to say "Items".
            var tip = Avalonia.Controls.ToolTip.GetTip((Avalonia.Controls.Control)rail.ContainerFromIndex(0)!.GetVisualDescendants().OfType<Avalonia.Controls.Panel>().First());
            window.Close();
            return (panel, dots, ((Avalonia.Controls.TextBlock)badge.Child!).Text, tip);
        });
        Assert.IsType<Qualelia.App.Controls.RailPanel>(shown.panel);
        Assert.Equal(1, shown.dots);
        Assert.Equal("3", shown.Text);
        Assert.Equal("Items", shown.tip);
    }

    [Fact]
    public async Task TheEditSheetRenamesTheItemAndShowsAnAddedField()
    {
        var detail = AddLogin();
        var shown = await Headless.Run(() =>
        {
            var window = new Avalonia.Controls.Window { Width = 1100, Height = 700, Content = new Qualelia.App.Views.EntriesView { DataContext = _items } };
            window.Show();
            detail.BeginEditCommand.Execute(null);
            detail.Edit!.AddField();
            window.UpdateLayout();
            var sheet = window.GetVisualDescendants().OfType<Qualelia.App.Views.EditItemSheet>().Single();
            var fieldRows = sheet.GetVisualDescendants().OfType<Avalonia.Controls.TextBox>().Count(box => box.Name == "EditedFieldName");
            sheet.FindDescendantNamed<Avalonia.Controls.TextBox>("EditedFieldName")!.Text = "PIN";
            var label = sheet.FindDescendantNamed<Qualelia.App.Controls.FieldRow>("EditedField")!.Label;
            sheet.FindDescendantNamed<Avalonia.Controls.TextBox>("DraftTitle")!.Text = "GitHub work";
            var save = sheet.FindDescendantNamed<Avalonia.Controls.Button>("SaveEdit")!;
            var open = sheet.IsVisible;
            save.Command!.Execute(null);
            var closed = !sheet.IsVisible;
            window.Close();
            return (open, fieldRows, label, closed, _items.Selected?.Title);
        });
        Assert.Equal((true, 1, "PIN", true, "GitHub work"), shown);
        Assert.NotNull(_session.Unlocked!.Find(new EntryName("", "GitHub work")));
    }

    [Fact]
    public async Task ANewItemIsCountedInTheSidebarAtOnceAndItsPlaceOpensAgainAfterTheMenusPage()
    {
        var counts = await Headless.Run(() =>
        {
            // The shell is served a vault set built by VaultSetTests.Vaults over this session.
            using var vaults = VaultSetTests.Vaults(_session);
            using var shell = new ShellViewModel(_session);
            shell.Serve(vaults);
            // RunJobs runs the posted work so the sidebar counts are filled in before they are
            // read.
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            string AllItems() => shell.SidebarRows.OfType<PlaceRow>().Single(row => row.Place == ItemPlace.All).Count;
            // With an empty vault, the All place shows an empty count text instead of "0".
            var before = AllItems();
            shell.SelectedSidebarRow = shell.SidebarRows.OfType<PlaceRow>().Single(row => row.Place == ItemPlace.All);
            // File › New item (Ctrl+N): the new-item panel, then Create.
            shell.Items.BeginAddCommand.Execute(null);
            shell.Items.NewTitle = "GitHub";
            shell.Items.CreateCommand.Execute(null);
            // The recounted sidebar still marks the place shown.
            var marked = (shell.SelectedSidebarRow as PlaceRow)?.Count;
            // ☰ qualelia › Settings, as AppCommands goes there; then the place is clicked again.
            shell.Current = Destinations.Of(DestinationKind.Settings);
            shell.SelectedSidebarRow = shell.SidebarRows.OfType<PlaceRow>().Single(row => row.Place == ItemPlace.All);
            return (before, AllItems(), shell.Items.Rows.Count, marked, shell.Current.Kind);
        });
        // The expected values are: no count before, "1" after the create, one row listed, the
        // marked row showing "1", and the items screen back after leaving Settings.
        Assert.Equal(("", "1", 1, "1", DestinationKind.Entries), counts);
    }

    [Fact]
    public async Task AnItemRestoredFromTheTrashIsCountedInTheSidebar()
    {
        AddLogin();
        // The item is recycled through the session, and the second argument accepts only the
        // Recycled outcome.
        _session.Write(vault => vault.RemoveEntry(new EntryName("", "GitHub")), outcome => outcome == DeletionOutcome.Recycled);
        var count = await Headless.Run(() =>
        {
            using var vaults = VaultSetTests.Vaults(_session);
            using var shell = new ShellViewModel(_session);
            shell.Serve(vaults);
            shell.Current = Qualelia.App.Navigation.Destinations.Of(Qualelia.App.Navigation.DestinationKind.Trash);
            // With the trash as destination, the shell's Content is the trash view model.
            var trash = (TrashViewModel)shell.Content!;
            trash.Selected = trash.Rows[0];
            trash.RestoreCommand.Execute(null);
            return shell.SidebarRows.OfType<PlaceRow>().Single(row => row.Place == ItemPlace.All).Count;
        });
        Assert.Equal("1", count);
    }

    [Fact]
    public async Task AnotherVaultOpenedInTheWindowListsItsOwnItems()
    {
        AddLogin();
        var path = Path.Combine(_dir, "kp.kdbx");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "keepass.kdbx"), path);
        var titles = await Headless.Run(() =>
        {
            using var shell = new ShellViewModel(_session);
            // Items is read once so its list exists before the vault changes, which lets the test
            // check that an existing list follows the newly opened vault.
            _ = shell.Items;
            _session.Lock(VaultLockReason.Manual);
            // The fixture is opened with the password "kp", and the key parts are disposed once
            // Open returns.
            using (var parts = new VaultKeyParts("kp"u8.ToArray(), null, null, null))
                _session.Open(path, parts, out _);
            // Pending UI work runs so the list reflects the newly opened vault.
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            return shell.Items.Rows.Select(row => row.Title).ToList();
        });
        Assert.NotEmpty(titles);
        // GitHub belongs to the vault that was locked, so it must not appear.
        Assert.DoesNotContain("GitHub", titles);
    }

    [Fact]
    public async Task AnItemKeePassXcAddedIsMergedWithNoOtherItemSaidToHaveChanged()
    {
        var path = Path.Combine(_dir, "kp.kdbx");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "keepass.kdbx"), path);
        // A separate session with its own home directory opens the copied fixture.
        using var session = new AppVaultSession(Path.Combine(_dir, "kp-home"));
        using (var parts = new VaultKeyParts("kp"u8.ToArray(), null, null, null))
            Assert.Equal(UnlockOutcome.Opened, session.Open(path, parts, out _));
        var notice = await Headless.Run(() =>
        {
            using var shell = new ShellViewModel(session);
            // keepass-extra.kdbx is keepass.kdbx after `keepassxc-cli add -u bob keepass.kdbx Extra`.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "keepass-extra.kdbx"), path, true);
            // As the file's watch does when it sees the save (here without waiting on the watch).
            shell.MergeOutside();
            // Pending UI work runs so the merge's notice is set before it is read.
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            return shell.Notice;
        });
        // The notice names the vault by its file name without the extension, "kp".
        Assert.Equal("Another program saved kp, and qualelia merged it with your changes and saved.", notice);
        Assert.NotNull(session.Unlocked!.Find(new EntryName("", "Extra")));
    }

    [Fact]
    public async Task TheGenerateDialogAppliesAPassphraseToTheEditor()
    {
        var detail = AddLogin();
        detail.BeginEditCommand.Execute(null);
        var edit = detail.Edit!;
        var choices = new GeneratorViewModel { IsWords = true, WordCount = 4, Separator = "-" };
        var length = await Headless.Run(() =>
        {
            // The dialog writes its result into the editor's ReplacementPassword field.
            var dialog = Qualelia.App.Views.GeneratePasswordWindow.For(_clipboard, choices, edit.ReplacementPassword);
            dialog.Show();
            ((GeneratePasswordViewModel)dialog.DataContext!).ApplyCommand.Execute(null);
            var applied = edit.ReplacementPassword.MaskedLength;
            dialog.Close();
            return applied;
        });
        // Four six-letter words joined by three separators give 4 × 6 + 3 = 27 characters.
        Assert.Equal(4 * 6 + 3, length);
        Assert.True(edit.Save(), edit.Error);
        Assert.Matches("^[a-z]{6}(-[a-z]{6}){3}$", _session.Unlocked!.Find(detail.Name)!.Password);
    }

    [Fact]
    public async Task AVaultFileAnotherProgramSavedIsMergedAndTheNoticeSaysSo()
    {
        AddLogin();
        var path = _session.VaultPath!;
        var theirs = Path.Combine(_dir, "theirs.kdbx");
        // A copy of the vault is changed in a second session with its own home directory, then
        // moved over the original.
        File.Copy(path, theirs);
        using (var other = new AppVaultSession(Path.Combine(_dir, "other-home")))
        {
            using (var parts = new VaultKeyParts("correct horse"u8.ToArray(), null, null, null))
                Assert.Equal(UnlockOutcome.Opened, other.Open(theirs, parts, out _));
            using var items = new EntriesViewModel(other, _clipboard, _clock);
            // The Mail item is added in the other session, into theirs.kdbx.
            Assert.NotNull(items.Add(ItemTemplate.Login, "Mail", "ann"));
        }
        var notice = await Headless.Run(() =>
        {
            // The shell exists before the file is replaced, so its watch is already running when
            // the replacement happens.
            using var shell = new ShellViewModel(_session);
            File.Move(theirs, path, true);
            // The UI jobs run on each spin for up to 10 seconds until a notice appears; on timeout
            // the notice stays null and the check below fails.
            SpinWait.SpinUntil(() => { Avalonia.Threading.Dispatcher.UIThread.RunJobs(); return shell.Notice is not null; }, TimeSpan.FromSeconds(10));
            return (shell.Notice, shell.Items.Rows.Any(row => row.Title == "Mail"));
        });
        Assert.Equal(("Another program saved v, and qualelia merged it with your changes and saved.", true), notice);
        Assert.NotNull(_session.Unlocked!.Find(new EntryName("", "Mail")));
        // Both the other session's Mail and this session's GitHub survive the merge.
        Assert.NotNull(_session.Unlocked!.Find(new EntryName("", "GitHub")));
    }

    [Fact]
    public async Task TheVaultsOwnSavesInARowAreNotTakenForAnotherPrograms()
    {
        var seen = await Headless.Run(() =>
        {
            using var shell = new ShellViewModel(_session);
            // Each AddLogin saves the vault, making five saves in a row by this app.
            for (var i = 0; i < 5; i++)
                AddLogin("Site " + i);
            // No merge is expected, so this wait normally runs the full second before giving up.
            SpinWait.SpinUntil(() => { Avalonia.Threading.Dispatcher.UIThread.RunJobs(); return shell.LastMerge is not null; }, TimeSpan.FromSeconds(1));
            return (shell.LastMerge, shell.Notice);
        });
        Assert.Equal((null, null), seen);
    }

    /// <summary>
    /// Only the attachment pickers answer; every other picker returns null.
    /// </summary>
    private sealed class TestPicker(string destination, string? attachment = null) : IVaultFilePicker
    {
        internal string Destination => destination;
        public Task<string?> PickAttachmentDestinationAsync(string suggestedName) => Task.FromResult<string?>(destination);
        public Task<string?> PickVaultAsync() => Task.FromResult<string?>(null);
        public Task<string?> PickNewVaultAsync(string suggestedName) => Task.FromResult<string?>(null);
        public Task<string?> PickKeyFileAsync() => Task.FromResult<string?>(null);
        public Task<string?> PickBackupAsync() => Task.FromResult<string?>(null);
        public Task<string?> PickAttachmentAsync() => Task.FromResult(attachment);
        public Task<string?> PickFolderAsync() => Task.FromResult<string?>(null);
        public Task<string?> PickDotEnvAsync(string? directory) => Task.FromResult<string?>(null);
        public Task<string?> PickDotEnvFolderAsync(string? directory) => Task.FromResult<string?>(null);
        public Task<string?> PickReferenceFileAsync(string suggestedName, string? folder) => Task.FromResult<string?>(null);
    }
}

/// <summary>A clipboard held in memory, for the tests that look at what was copied.</summary>
internal sealed class TestClipboard : IAppClipboard
{
    /// <summary>
    /// Text is null after ClearAsync, which is how the countdown tests see the clipboard was
    /// cleared.
    /// </summary>
    internal string? Text { get; private set; }
    public Task SetTextAsync(string text) { Text = text; return Task.CompletedTask; }
    public Task<string?> GetTextAsync() => Task.FromResult(Text);
    public Task ClearAsync() { Text = null; return Task.CompletedTask; }
}

internal static class Find
{
    /// <summary>
    /// Returns the first visual descendant of type T with the given Name, or null if there is none.
    /// </summary>
    internal static T? FindDescendantNamed<T>(this Avalonia.Visual root, string name) where T : Avalonia.Controls.Control =>
        Avalonia.VisualTree.VisualExtensions.GetVisualDescendants(root).OfType<T>().FirstOrDefault(control => control.Name == name);
}

/// <summary>A clock the test moves by hand; its timers fire as it passes their times.</summary>
internal sealed class ManualClock(DateTimeOffset start) : TimeProvider
{
    /// <summary>
    /// The list is guarded by its own lock because CreateTimer, Advance and timer Dispose all touch
    /// it.
    /// </summary>
    private readonly List<ManualTimer> _timers = [];
    private DateTimeOffset _now = start;

    /// <summary>
    /// Time stands still except when Advance moves it.
    /// </summary>
    public override DateTimeOffset GetUtcNow() => _now;

    public override ITimer CreateTimer(TimerCallback callback, object? state, TimeSpan dueTime, TimeSpan period)
    {
        var timer = new ManualTimer(this, callback, state);
        // Change runs before the timer is listed, so Advance never sees it without a due time;
        // with an infinite dueTime, Next is null and it never fires.
        timer.Change(dueTime, period);
        lock (_timers) _timers.Add(timer);
        return timer;
    }

    /// <summary>Moves the clock on one second at a time, firing what falls due.</summary>
    internal void Advance(TimeSpan by)
    {
        var end = _now + by;
        while (_now < end)
        {
            // Steps are at most one second: Advance(2.5 s) moves by 1 s, 1 s, then 0.5 s, checking
            // for due timers after each step.
            var step = end - _now < TimeSpan.FromSeconds(1) ? end - _now : TimeSpan.FromSeconds(1);
            _now += step;
            ManualTimer[] due;
            // The due timers are copied under the lock, so callbacks can create or dispose timers
            // without changing the list being walked.
            lock (_timers) due = [.. _timers.Where(timer => timer.Next is { } next && next <= _now)];
            // A timer fires at most once per step: with a 0.5 s period due at 0.5 s, the 1 s step
            // fires it once and moves Next to 1.0 s, which waits for the next step.
            foreach (var timer in due) timer.Fire();
        }
    }

    private sealed class ManualTimer(ManualClock clock, TimerCallback callback, object? state) : ITimer
    {
        private TimeSpan _period;
        internal DateTimeOffset? Next { get; private set; }

        public bool Change(TimeSpan dueTime, TimeSpan period)
        {
            _period = period;
            // The due time is counted from the clock's current time.
            Next = dueTime == Timeout.InfiniteTimeSpan ? null : clock._now + dueTime;
            return true;
        }

        internal void Fire()
        {
            // Next moves on before the callback runs, so a Change made inside the callback wins; a
            // zero or infinite period makes a one-shot timer whose Next becomes null.
            Next = _period is { Ticks: > 0 } p && _period != Timeout.InfiniteTimeSpan ? Next + p : null;
            callback(state);
        }

        /// <summary>
        /// Clearing Next and leaving the list stops the timer from being found due by later steps.
        /// </summary>
        public void Dispose() { Next = null; lock (clock._timers) clock._timers.Remove(this); }
        public ValueTask DisposeAsync() { Dispose(); return ValueTask.CompletedTask; }
    }
}
