// Account sign-in and share links through the Core's own classes (AccountSignIn, ShareService,
// ShareAddress, ShareOpener, ShareReceipt) and as the shell joins them (the share dialog from an
// item, the Share links page, a link opened over the page, the settings' Account leaf) against
// stubs/ShareServer started in this process on a free 127.0.0.1 port, which QUALELIA_SHARE_URL
// points the Core at.
using System.Net;
using System.Net.Sockets;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Qualelia.App;
using Qualelia.App.Navigation;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.App.Views;
using Qualelia.Core;
using Qualelia.Core.Account;
using Qualelia.Core.Internal;
using Qualelia.Core.Ownership;
using Qualelia.Core.Sharing;
using Qualelia.Stubs.ShareServer;

namespace Qualelia.Tests;

/// <summary>One stand-in server for the share tests, and the environment pointing at it.</summary>
public sealed class ShareServerFixture : IDisposable
{
    public ShareServerFixture()
    {
        Server = StartOnFreePort();
        Environment.SetEnvironmentVariable(ShareEndpoint.EnvironmentVariable, Server.Address.GetLeftPart(UriPartial.Authority));
    }

    /// <summary>A stand-in server on a free 127.0.0.1 port, its mail in a new temporary folder, with the feed and crash folders given.</summary>
    internal static ShareServer StartOnFreePort(string? feed = null, string? crashes = null)
    {
        // Port 0 asks the system for a free loopback port; the listener is stopped at once, and
        // its number is passed to the server.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // Each server gets a fresh temporary mail folder, and the feed and crash folders default
        // to null.
        return ShareServer.Start(port, Directory.CreateTempSubdirectory("qualelia-mail-").FullName, feed: feed, crashes: crashes);
    }

    public ShareServer Server { get; }

    public void Dispose() => Server.Dispose();
}

/// <summary>
/// The server fixture is shared by the class, while each test gets its own temporary folder and
/// HTTP handler. Sign-ins and vaults use separate homes under that folder.
/// </summary>
public sealed class ShareTests : IClassFixture<ShareServerFixture>, IDisposable
{
    /// <summary>
    /// The passphrase every passphrase-protected link in these tests is made and opened with.
    /// </summary>
    private const string Passphrase = "plump-otter-sings-below-seven-lanterns";
    private readonly ShareServerFixture _fixture;
    private readonly string _dir = Directory.CreateTempSubdirectory("qualelia-share-").FullName;
    /// <summary>
    /// One handler is shared by every client a test creates and is disposed with the test.
    /// </summary>
    private readonly HttpMessageHandler _transport = ShareClient.CreateTransport();

    public ShareTests(ShareServerFixture fixture)
    {
        _fixture = fixture;
        // Set in each test's constructor, before NewVault or OpenSession creates a vault.
        TestKeyDerivation.Cheap = true;
    }

    public void Dispose()
    {
        _transport.Dispose();
        Directory.Delete(_dir, true);
    }

    private AccountSignIn SignInFor(string home)
    {
        // AccountStore keeps the sign-in under this folder, which must exist first.
        Directory.CreateDirectory(home);
        return new AccountSignIn(new AccountClient(_transport), new AccountStore(home), TimeProvider.System);
    }

    /// <summary>The code the stand-in "emailed" to <paramref name="email"/>.</summary>
    private string MailedCode(string email) =>
        File.ReadAllLines(_fixture.Server.MailFile(email)).Single(line => line.StartsWith("code: ")).Substring(6);

    private async Task<AccountSignIn> SignedInAsync(string home, string email)
    {
        // Signs in through the two steps a user takes: start with the email, then confirm with the
        // code read from the mail file. The test fails if either step does not succeed.
        var signIn = SignInFor(home);
        var (login, message) = await signIn.StartAsync(email, default);
        // If login is null, the message from StartAsync becomes the assertion's failure text.
        Assert.True(login is not null, message);
        var outcome = await signIn.ConfirmCodeAsync(login, MailedCode(email), default);
        Assert.Equal(SignInLinkEnd.SignedIn, outcome.End);
        return signIn;
    }

    private Vault NewVault(string name)
    {
        // The claim is held only while the vault is created and is released when the method
        // returns; each vault gets a claim home named after its file.
        var path = Path.Combine(_dir, name);
        using var claim = VaultClaim.Take(Path.Combine(_dir, "home-" + name), path, OwnerKind.DesktopApp);
        // Creation must report Created; the failure output is ignored.
        Assert.Equal(VaultCreationOutcome.Created, VaultCreation.TryCreate(claim, path, "pw", "pw", null, out var vault, out var failure));
        return vault!;
    }

    [Fact]
    public async Task SignsInWithTheEmailedCodeAndRefusesAWrongOne()
    {
        var home = Path.Combine(_dir, "a");
        var signIn = SignInFor(home);
        // The email is given with spaces around it, but the mail is read under the trimmed
        // address, so the address must be used trimmed.
        var (login, _) = await signIn.StartAsync("  ann@example.org ", default);
        Assert.NotNull(login);

        var code = MailedCode("ann@example.org");
        // The wrong code is the real one plus one, wrapped to six digits. For example, 999999
        // becomes 0 and is sent as 000000, so it always differs from the real code and keeps its
        // length.
        var wrong = (int.Parse(code) + 1) % 1_000_000;
        var refused = await signIn.ConfirmCodeAsync(login, wrong.ToString("D6"), default);
        Assert.Equal(SignInLinkEnd.WrongCode, refused.End);
        // One wrong try leaves 4 tries in the message and still no current account.
        Assert.Contains("4 tries left", refused.Message);
        Assert.Null(signIn.Current);

        // The right code is accepted with a space after the third digit; for example, 123456 is
        // sent as 123 456.
        var done = await signIn.ConfirmCodeAsync(login, code[..3] + " " + code[3..], default);
        Assert.Equal(SignInLinkEnd.SignedIn, done.End);
        Assert.Equal("ann@example.org", signIn.Current!.Email);
        var status = await signIn.StatusAsync(default);
        Assert.Equal("ann@example.org", status.Details!.Email);

        // Signing out with false succeeds and clears Current.
        Assert.True((await signIn.SignOutAsync(false, default)).Ok);
        Assert.Null(signIn.Current);
    }

    [Fact]
    public async Task SharesAnItemWithAPassphraseOpensItInAnotherVaultAndRevokesIt()
    {
        var sender = await SignedInAsync(Path.Combine(_dir, "s"), "sam@example.org");
        // The share service reads the sender's sign-in from the same home it was stored in.
        var service = new ShareService(new ShareClient(_transport), new AccountStore(Path.Combine(_dir, "s")), TimeProvider.System);
        using var mine = NewVault("mine.kdbx");
        mine.CreateEntryAtPath(new VaultEntry { Title = "Bank", Username = "sam", Password = "hunter22", Url = "https://bank.example" });
        // A PIN field is added to the item so its value can be checked after the item arrives in
        // the other vault.
        mine.SetFields(new EntryName("", "Bank"), [new FieldWrite("PIN", "0042", true)]);

        using var passphrase = new SecretBuffer();
        passphrase.Append(Passphrase);
        // Shares the whole item (empty field name) for two hours and three views, with the
        // passphrase and a recipient label.
        var made = await service.CreateAsync(mine, new ShareRequest(new EntryName("", "Bank"), "", TimeSpan.FromHours(2), 3, passphrase, "Ann"), default);
        Assert.True(made.Ok, made.Message);
        // The item's password must not appear in the link text.
        Assert.DoesNotContain("hunter22", made.Link);
        // The share is recorded in the vault itself, and the listed info equals the one returned
        // by CreateAsync.
        var info = Assert.Single(ShareService.List(mine));
        Assert.Equal(made.Info, info);

        var (status, failure) = await service.StatusAsync(info, default);
        Assert.Equal(ShareFailure.None, failure);
        Assert.True(status!.Exists && status.NeedsPassphrase);
        Assert.Equal(3, status.ViewsLeft);
        // The expiry is accepted anywhere from 118 to 121 minutes from now, allowing for the time
        // the calls take.
        Assert.InRange(status.ExpiresAt!.Value - DateTimeOffset.UtcNow, TimeSpan.FromMinutes(118), TimeSpan.FromMinutes(121));

        // The recipient, signed out, on the same machine's stand-in.
        Assert.True(ShareAddress.TryRead(made.Link!, out var address));
        // IsElsewhere is false because the link points at the server this process started.
        Assert.False(address.IsElsewhere);
        var opener = new ShareOpener(new ShareClient(_transport));
        // A wrong passphrase ends as WrongPassphrase, and the next status check shows the view
        // count still at 3.
        var wrong = await opener.OpenAsync(address, "not-the-passphrase".AsMemory(), null!, default);
        Assert.Equal(ShareOpenEnd.WrongPassphrase, wrong.End);
        Assert.Equal(3, (await service.StatusAsync(info, default)).Status!.ViewsLeft);

        // The right passphrase opens the link and uses one view, so 3 becomes 2, and the sender's
        // email comes with it.
        var opened = await opener.OpenAsync(address, Passphrase.AsMemory(), null!, default);
        Assert.Equal(ShareOpenEnd.Opened, opened.End);
        Assert.Equal(2, opened.ViewsLeft);
        Assert.Equal("sam@example.org", opened.SharedBy);
        var opens = (await service.StatusAsync(info, default)).Status!.Opens;
        // One open is logged, and its By is null because the recipient is not signed in.
        Assert.Null(Assert.Single(opens).By);

        using var theirs = NewVault("theirs.kdbx");
        theirs.CreateEntryAtPath(new VaultEntry { Title = "Old bank", Username = "ann" });
        // AddItem takes a title from FreeTitle plus the sender; nothing is skipped, and both the
        // password and the PIN arrive.
        var received = ShareReceipt.AddItem(theirs, opened.Payload, ShareReceipt.FreeTitle(theirs, opened.Payload.Title), opened.SharedBy);
        Assert.Empty(received.Skipped);
        Assert.Equal("hunter22", theirs.Find(received.Name)!.Password);
        Assert.Equal("0042", theirs.Fields(received.Name)!.Single(f => f.Name == "PIN").Value);
        var password = opened.Payload.Fields.Single(f => f.Name == "password");
        // Replaces is true for the username field, which Old bank already holds; AddToField then
        // writes the shared password into Old bank.
        Assert.True(ShareReceipt.Replaces(theirs, new EntryName("", "Old bank"), opened.Payload.Fields.Single(f => f.Name == "username")));
        Assert.True(ShareReceipt.AddToField(theirs, new EntryName("", "Old bank"), password));
        Assert.Equal("hunter22", theirs.Find(new EntryName("", "Old bank"))!.Password);

        // Revoking removes the share from the vault's list, and afterwards the server reports it
        // gone and opening ends as Gone.
        var (revoked, why) = await service.RevokeAsync(mine, info, default);
        Assert.True(revoked == ShareFailure.None, why);
        Assert.Empty(ShareService.List(mine));
        Assert.False((await service.StatusAsync(info, default)).Status!.Exists);
        Assert.Equal(ShareOpenEnd.Gone, (await opener.OpenAsync(address, Passphrase.AsMemory(), null!, default)).End);

        Assert.True((await sender.SignOutAsync(false, default)).Ok);
    }

    [Fact]
    public async Task AChosenFieldOpensAsOftenAsItsViewLimitAllows()
    {
        await SignedInAsync(Path.Combine(_dir, "f"), "fay@example.org");
        var service = new ShareService(new ShareClient(_transport), new AccountStore(Path.Combine(_dir, "f")), TimeProvider.System);
        using var mine = NewVault("field.kdbx");
        mine.CreateEntryAtPath(new VaultEntry { Title = "Wifi", Username = "guest", Password = "lemon-tree" });

        // Shares only the password field for ten minutes and one view, with no passphrase and no
        // recipient.
        var made = await service.CreateAsync(mine, new ShareRequest(new EntryName("", "Wifi"), "password", TimeSpan.FromMinutes(10), 1, null, null), default);
        Assert.True(made.Ok, made.Message);
        Assert.True(ShareAddress.TryRead(made.Link!, out var address));
        var opener = new ShareOpener(new ShareClient(_transport));

        // Peeking reports Opened with 1 view left without using it. The open that follows uses
        // that view and returns only the password, and a second open finds the link Gone.
        var peek = await opener.PeekAsync(address, default);
        Assert.Equal(ShareOpenEnd.Opened, peek.End);
        Assert.Equal(1, peek.ViewsLeft);
        // An empty passphrase is passed because the link has none.
        var opened = await opener.OpenAsync(address, ReadOnlyMemory<char>.Empty, null!, default);
        Assert.Equal(ShareOpenEnd.Opened, opened.End);
        Assert.Equal(0, opened.ViewsLeft);
        Assert.Equal("lemon-tree", Assert.Single(opened.Payload.Fields).Value);
        Assert.Equal(ShareOpenEnd.Gone, (await opener.OpenAsync(address, ReadOnlyMemory<char>.Empty, null!, default)).End);
    }

    [Fact]
    public async Task TheSignInPanelTakesTheMailedCodeAfterAWrongOne()
    {
        // The panel signs in under its own home with the email preset, and the handler keeps the
        // account SignedIn raises.
        using var panel = new AccountSignInViewModel(SignInFor(Path.Combine(_dir, "p")), TimeProvider.System, null) { Email = "pia@example.org" };
        SignedInAccount? signedIn = null;
        panel.SignedIn += (_, account) => signedIn = account;

        await panel.SendSignInCodeCommand.ExecuteAsync(null);
        Assert.True(panel.IsAwaitingCode, panel.Error);
        var code = MailedCode("pia@example.org");
        // The wrong code is any six digits other than the real one: 000000, or 111111 when the
        // real code is 000000.
        panel.Code = code == "000000" ? "111111" : "000000";
        await panel.ConfirmCodeCommand.ExecuteAsync(null);
        // A wrong code sets the error and raises no SignedIn.
        Assert.True(panel.HasError);
        Assert.Null(signedIn);

        panel.Code = code;
        await panel.ConfirmCodeCommand.ExecuteAsync(null);
        // Polls for SignedIn up to 100 times at 50 ms, about five seconds, after the command's
        // task completes.
        for (var waited = 0; signedIn is null && waited < 100; waited++)
            await Task.Delay(50);
        Assert.Equal("pia@example.org", signedIn?.Email);
        // Once signed in, the panel is back at the email step.
        Assert.True(panel.IsEnteringEmail);
    }

    /// <summary>An open vault session of its own home, holding <paramref name="items"/>.</summary>
    private AppVaultSession OpenSession(string name, params VaultEntry[] items)
    {
        // Each session has its own home, so each can hold its own signed-in account; the vault is
        // created with password pw and left open.
        var session = new AppVaultSession(Path.Combine(_dir, "home-" + name));
        Assert.Equal(VaultCreationOutcome.Created, session.Create(Path.Combine(_dir, name + ".kdbx"), "pw", "pw", null, out _));
        // Items go straight into the open vault.
        foreach (var item in items)
            session.Unlocked!.CreateEntryAtPath(item);
        return session;
    }

    /// <summary>A link to the Bank item of <paramref name="session"/>, made by its signed-in account.</summary>
    private async Task<string> LinkAsync(AppVaultSession session, int views, string? passphrase)
    {
        using var secret = new SecretBuffer();
        // The buffer is always filled, but the request gets it only when a passphrase was given;
        // otherwise it gets null and the link has none.
        secret.Append(passphrase ?? string.Empty);
        // Shares the Bank item whole for one hour, with the given view limit and no recipient
        // label.
        var made = await new ShareService(new ShareClient(_transport), new AccountStore(session.Home), TimeProvider.System)
            .CreateAsync(session.Unlocked!, new ShareRequest(new EntryName("", "Bank"), "", TimeSpan.FromHours(1), views, passphrase is null ? null : secret, null), default);
        Assert.True(made.Ok, made.Message);
        return made.Link!;
    }

    /// <summary>
    /// Builds a new Bank item each time it is read.
    /// </summary>
    private static VaultEntry Bank => new() { Title = "Bank", Username = "sam", Password = "hunter22" };

    /// <summary>The shell's Share links page, checked.</summary>
    private static async Task<SharingViewModel> CheckedPageAsync(ShellViewModel shell)
    {
        // Navigating to Sharing makes the shell's content the Share links page, and the status
        // check runs before the page is returned.
        shell.Current = Destinations.Of(DestinationKind.Sharing);
        var page = Assert.IsType<SharingViewModel>(shell.Content);
        await page.CheckStatusCommand.ExecuteAsync(null);
        return page;
    }

    [Fact]
    public async Task TheItemsShareDialogSharesTheWholeItemAndAChosenFieldWithAPassphraseExpiryAndViewLimit()
    {
        using var session = OpenSession("dialog", Bank);
        await SignedInAsync(session.Home, "dan@example.org");
        // Both shares run in one headless session through the same shell. ShareAsync opens the
        // dialog for Bank, sets it up, creates the link and closes the dialog.
        var links = await Headless.RunAsync(async () =>
        {
            var shell = new ShellViewModel(session);
            async Task<string> ShareAsync(bool whole, TimeSpan expiry, int views)
            {
                shell.ShareCommand.Execute(new EntryName("", "Bank"));
                var dialog = shell.Sharing!;
                // Each field's check is set to whether it is the password, so when ShareWholeItem
                // is false only the password is shared.
                dialog.ShareWholeItem = whole;
                foreach (var field in dialog.Fields)
                    field.IsChecked = field.Name == "password";
                (dialog.SelectedExpiry, dialog.SelectedViews, dialog.RequirePassphrase, dialog.Recipient) = (expiry, views, true, "Bob");
                // The passphrase is typed key by key into the dialog's secret box.
                foreach (var typed in Passphrase)
                    dialog.Passphrase!.Type(typed);
                await dialog.CreateLinkCommand!.ExecuteAsync(null);
                // When no link was made, the error and unavailable texts are returned instead, and
                // the TryRead check below shows them as its failure message.
                var link = dialog.IsMade ? dialog.Link : dialog.ShareError + dialog.Unavailable;
                dialog.DoneCommand!.Execute(null);
                return link;
            }
            // The first share is the whole item for seven days and three views; the second is the
            // password alone for one hour and one view.
            return new[] { await ShareAsync(true, TimeSpan.FromDays(7), 3), await ShareAsync(false, TimeSpan.FromHours(1), 1) };
        });

        Assert.All(links, link => Assert.True(ShareAddress.TryRead(link, out _), link));
        // Ordered by view limit, so the one-view password share comes first.
        var sent = ShareService.List(session.Unlocked!).OrderBy(info => info.Views).ToList();
        Assert.Equal([("password", 1, "Bob"), ("", 3, "Bob")], sent.Select(info => (info.Field, info.Views, info.Recipient)));
        Assert.InRange(sent[0].ExpiresAt - DateTimeOffset.UtcNow, TimeSpan.FromMinutes(58), TimeSpan.FromMinutes(61));
        Assert.InRange(sent[1].ExpiresAt - DateTimeOffset.UtcNow, TimeSpan.FromDays(6.9), TimeSpan.FromDays(7.1));
        var (status, _) = await new ShareService(new ShareClient(_transport), new AccountStore(session.Home), TimeProvider.System).StatusAsync(sent[0], default);
        Assert.True(status!.NeedsPassphrase);
    }

    [Fact]
    public async Task ALinkOpenedInASecondVaultIsAddedAsAnItemAndIntoAnItemsField()
    {
        using var sender = OpenSession("from", Bank);
        await SignedInAsync(sender.Home, "eve@example.org");
        // A two-view link: one view for each time the receiver opens it below.
        var link = await LinkAsync(sender, 2, Passphrase);
        using var receiver = OpenSession("to", new VaultEntry { Title = "Old bank", Username = "ann" });

        await Headless.RunAsync(async () =>
        {
            var shell = new ShellViewModel(receiver);
            async Task<ReceiveShareViewModel> OpenAsync()
            {
                // Each open goes through the shell's open-link dialog: set the text, wait for the
                // peek, type the passphrase, then open.
                shell.OpenShareLinkCommand.Execute(null);
                var received = shell.Received!;
                received.LinkText = link;
                // The peek is awaited so the link has been checked before the passphrase is
                // entered.
                await received.Peeking;
                foreach (var typed in Passphrase)
                    received.Passphrase.Type(typed);
                await received.OpenCommand.ExecuteAsync(null);
                Assert.True(received.IsOpened, received.Status);
                return received;
            }
            (await OpenAsync()).AddToVaultCommand.Execute(null);

            // The second open, using the remaining view, writes into the Old bank item's password
            // field instead of adding a new item.
            var into = await OpenAsync();
            into.BeginAddToItemCommand.Execute(null);
            into.TargetItem = into.Items.Single(path => path.EndsWith("Old bank", StringComparison.Ordinal));
            into.TargetField = into.Fields.Single(row => row.Name == "password");
            into.AddToItemCommand.Execute(null);
            return 0;
        });

        // Both the new Bank item and Old bank end with the shared password.
        var vault = receiver.Unlocked!;
        Assert.Equal("hunter22", vault.Find(new EntryName("", "Bank"))!.Password);
        Assert.Equal("hunter22", vault.Find(new EntryName("", "Old bank"))!.Password);
    }

    [Fact]
    public async Task AWrongPassphraseIsRefusedWithoutUsingAView()
    {
        using var sender = OpenSession("wrong", Bank);
        await SignedInAsync(sender.Home, "gil@example.org");
        // A one-view link, so a view used by the wrong passphrase would leave none.
        var link = await LinkAsync(sender, 1, Passphrase);
        using var receiver = OpenSession("wrong-to");

        var (opened, error, status) = await Headless.RunAsync(async () =>
        {
            var shell = new ShellViewModel(receiver);
            shell.OpenShareLinkCommand.Execute(null);
            var received = shell.Received!;
            // A shown view is needed because the open is started by the Enter key, not by calling
            // the command.
            var window = new Window { Content = new ReceiveShareView { DataContext = received } };
            window.Show();
            received.LinkText = link;
            await received.Peeking;
            foreach (var typed in "not-the-passphrase")
                received.Passphrase.Type(typed);
            // Enter in the passphrase box opens, as the dialog's Open does.
            Dispatcher.UIThread.RunJobs();
            // Pending UI work is run first so the typed passphrase is in place, then Enter is
            // pressed on the window.
            window.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, "\r");
            // ExecutionTask is null if Enter did not start the command; then nothing is awaited,
            // and the assertions below decide.
            await (received.OpenCommand.ExecutionTask ?? Task.CompletedTask);
            window.Close();
            return (received.IsOpened, received.IsError, received.Status);
        });

        Assert.False(opened);
        Assert.True(error, status);
        var (left, _) = await new ShareService(new ShareClient(_transport), new AccountStore(sender.Home), TimeProvider.System)
            .StatusAsync(Assert.Single(ShareService.List(sender.Unlocked!)), default);
        // The single view is still left after the refused try.
        Assert.Equal(1, left!.ViewsLeft);
    }

    [Fact]
    public async Task TheShareLinksPageChecksHowALinkStands()
    {
        using var sender = OpenSession("status", Bank);
        await SignedInAsync(sender.Home, "hal@example.org");
        // A three-view link with no passphrase, opened once directly, which leaves two views.
        var link = await LinkAsync(sender, 3, null);
        Assert.True(ShareAddress.TryRead(link, out var address));
        Assert.Equal(ShareOpenEnd.Opened, (await new ShareOpener(new ShareClient(_transport)).OpenAsync(address, ReadOnlyMemory<char>.Empty, null!, default)).End);

        // The checked page lists exactly one share.
        var row = Assert.Single((await Headless.RunAsync(() => CheckedPageAsync(new ShellViewModel(sender)))).Shares);

        Assert.Equal(ShareStatusTone.Ok, row.StatusTone);
        // The status is the text UseText.ShareOpensWarning gives for 2, shown with an Ok tone, and
        // a receipt is present.
        Assert.Equal(UseText.ShareOpensWarning(2), row.Status);
        Assert.False(string.IsNullOrEmpty(row.Receipt));
    }

    [Fact]
    public async Task ALinkRevokedOnTheShareLinksPageNoLongerOpens()
    {
        using var sender = OpenSession("revoke", Bank);
        await SignedInAsync(sender.Home, "ida@example.org");
        var link = await LinkAsync(sender, 3, null);
        using var receiver = OpenSession("revoke-to");

        var (left, refused) = await Headless.RunAsync(async () =>
        {
            var page = await CheckedPageAsync(new ShellViewModel(sender));
            // Revoking asks first; the confirm command then revokes the same row.
            page.AskRevokeCommand.Execute(page.Shares[0]);
            await page.ConfirmRevokeCommand.ExecuteAsync(page.Shares[0]);
            var shell = new ShellViewModel(receiver);
            shell.OpenShareLinkCommand.Execute(null);
            // The receiver only peeks at the revoked link, and its status ends with the text
            // asking the sender for a new link.
            shell.Received!.LinkText = link;
            await shell.Received.Peeking;
            return (page.Shares.Count, shell.Received.Status);
        });

        Assert.Equal(0, left);
        Assert.Empty(ShareService.List(sender.Unlocked!));
        Assert.EndsWith(Qualelia.App.Resources.Strings.AskWhoeverSentItForANewLink, refused);
    }

    [Fact]
    public async Task TheSettingsAccountLeafSignsOut()
    {
        using var session = OpenSession("out");
        await SignedInAsync(session.Home, "joe@example.org");

        var (before, after) = await Headless.RunAsync(async () =>
        {
            // The settings' Account leaf reads the sign-in stored under the session's home.
            var account = new SettingsViewModel(session, new DesktopPreferences(session.Home)).Account;
            var before = account.IsSignedIn;
            await account.SignOutCommand.ExecuteAsync(null);
            return (before, account.IsSignedIn);
        });

        Assert.True(before);
        Assert.False(after);
        // Signing out also removes the stored account.
        Assert.Null(new AccountStore(session.Home).Read());
    }

    /// <summary>The mailed link the app is started with, as the start hands it to the window, completes the Account leaf's waiting sign-in.</summary>
    [Fact]
    public async Task TheSignInLinkTheAppIsStartedWithSignsInTheWaitingAccountLeaf()
    {
        using var session = OpenSession("link");

        var (end, signedIn) = await Headless.RunAsync(async () =>
        {
            var account = new SettingsViewModel(session, new DesktopPreferences(session.Home)).Account;
            account.SignIn.Email = "lee@example.org";
            // Sends a sign-in link by email and leaves the leaf waiting, with nothing confirmed
            // yet.
            await account.SignIn.SendLinkCommand.ExecuteAsync(null);
            var window = new MainWindow();
            // The main window is joined to the session, an unlock view model and a shell before it
            // is handed the link.
            window.Join(session, new UnlockViewModel(session, window.Picker), new ShellViewModel(session));
            // The link is the mail file's line starting with "link: ", minus those six characters.
            var link = File.ReadAllLines(_fixture.Server.MailFile("lee@example.org")).Single(line => line.StartsWith("link: "))[6..];
            // Handing the link over as a started-with argument returns a task of the sign-in
            // outcome, which must end as Confirmed.
            var outcome = (Task<SignInLinkOutcome>)window.Take(HandedFile.HandedBy([link], _dir));
            var end = (await outcome).End;
            // The leaf's state is polled up to 50 times at 100 ms.
            for (var i = 0; i < 50 && !account.IsSignedIn; i++)
                await Task.Delay(100);
            return (end, account.IsSignedIn);
        });

        Assert.Equal(SignInLinkEnd.Confirmed, end);
        Assert.True(signedIn);
    }

    [Fact]
    public async Task TheSettingsAccountLeafSendsTheSignInLinkThenOffersCancelAndSendAgain()
    {
        using var session = OpenSession("send");

        var (sent, cancelled) = await Headless.RunAsync(async () =>
        {
            var settings = new SettingsViewModel(session, new DesktopPreferences(session.Home)) { Section = SettingsSectionChoice.Account };
            var window = new Window { Width = 1100, Height = 720, Content = new SettingsView { DataContext = settings } };
            window.Show();
            settings.Account.SignIn.Email = "kim@example.org";
            // Lists which of the three named buttons are visible after a layout pass, joined by
            // commas in the array's order.
            string Shown()
            {
                window.UpdateLayout();
                return string.Join(",", new[] { "AccountSendSignInLink", "AccountCancelSignIn", "AccountSendSignInAgain" }
                    .Where(name => window.FindDescendantNamed<Button>(name)!.IsEffectivelyVisible));
            }
            SettingsTests.Click(window, window.FindDescendantNamed<Button>("AccountSendSignInLink")!);
            // The click starts the command, and awaiting its task lets the visible buttons reflect
            // the sent state.
            await settings.Account.SignIn.SendLinkCommand.ExecutionTask!;
            var sent = Shown();
            SettingsTests.Click(window, window.FindDescendantNamed<Button>("AccountCancelSignIn")!);
            var cancelled = Shown();
            window.Close();
            return (sent, cancelled);
        });

        // After sending, Cancel and Send again show; after cancelling, only the send button shows
        // again.
        Assert.Equal("AccountCancelSignIn,AccountSendSignInAgain", sent);
        Assert.Equal("AccountSendSignInLink", cancelled);
        // The mail file exists, so the link was sent even though the sign-in was then cancelled.
        Assert.True(File.Exists(_fixture.Server.MailFile("kim@example.org")));
    }
}
