// Browser jobs: a browser paired over the vault's pipe through the pairing window and listed in the
// settings' pairings; through the Core's own classes, a login looked up for a page by its site (and
// not for a look-alike host), a pairing listed, removed, then no longer vouched for, and the
// native-messaging host turned on and off from the settings' browser rows under a temporary HOME,
// making the missing command link that its manifest names.
using System.Security.Cryptography;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.App.Views;
using Qualelia.Core;
using Qualelia.Core.Agents;
using Qualelia.Core.Browser;
using Qualelia.Core.Clients;
using Qualelia.Core.Internal;
using Qualelia.Core.Ipc;
using Qualelia.Core.Linking;
using Qualelia.Core.Ownership;
using Qualelia.Infrastructure;

namespace Qualelia.Tests;

/// <summary>
/// Each test gets a fresh instance and so its own temporary folder. Dispose removes that folder
/// with everything the test wrote into it: the vault, the home folder, manifests and links.
/// </summary>
public sealed class BrowserTests : IDisposable
{
    /// <summary>
    /// Used as both the password and its confirmation when the vault is made. Its UTF-8 bytes
    /// unlock the vault again in the pipe test, so the two uses must stay equal.
    /// </summary>
    private const string Password = "correct horse";
    private readonly string _dir = Directory.CreateTempSubdirectory("qualelia-browser-").FullName;

    /// <summary>
    /// The flag is static and is set before any vault is created, so every test in the class runs
    /// with it on.
    /// </summary>
    public BrowserTests() => TestKeyDerivation.Cheap = true;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// The claim is released when the method returns, after creation. The returned vault outlives
    /// the claim, and the caller owns it and must dispose it.
    /// </summary>
    private Vault Create()
    {
        var path = Path.Combine(_dir, "v.kdbx");
        // The claim's home is _dir/home. The pairing test later reads its pairings from the same
        // folder.
        using var claim = VaultClaim.Take(Path.Combine(_dir, "home"), path, OwnerKind.DesktopApp);
        var outcome = VaultCreation.TryCreate(claim, path, Password, Password, null, out var vault, out var failure);
        // The failure text is the assertion message, so a failed creation shows its reason.
        Assert.True(outcome == VaultCreationOutcome.Created, failure);
        return vault!;
    }

    /// <summary>
    /// Reads the saved items, not the vault's unsaved state. That is why the login test saves
    /// before looking. A page that LoginLookup refuses yields an empty list rather than a failure,
    /// so a refused host and an unmatched one look the same here.
    /// </summary>
    private static IReadOnlyList<BrowserItem> Found(Vault vault, string page)
    {
        Assert.Equal(SavedRead.Current, vault.ReadSavedBrowserItems(out var items));
        // The refusal is discarded. The public-suffix case calls TryRead directly to check the
        // reason.
        if (!LoginLookup.TryRead(page, string.Empty, httpAuthentication: false, out var lookup, out _))
        {
            return [];
        }
        // Matching is done at the current time. Only the Matched list is returned.
        return LoginCandidates.Of(lookup, items, DateTimeOffset.UtcNow).Matched;
    }

    [Fact]
    public async Task A_browser_paired_over_the_pipe_through_the_pairing_window_is_listed() => await Headless.RunAsync(async () =>
    {
        // The vault is created and closed at once so the app session can open the file itself, as
        // the app would.
        Create().Dispose();
        // Stays null until the vault set calls the factory. The channel! below relies on that call
        // having happened by the time the pairing is answered.
        WindowApprovalChannel? channel = null;
        var inView = new AppVaultSession(_dir);
        using var vaults = VaultSetTests.Vaults(inView, () => channel = new WindowApprovalChannel());
        using (var parts = new VaultKeyParts(System.Text.Encoding.UTF8.GetBytes(Password), null, null, null))
            Assert.Equal(UnlockOutcome.Opened, inView.Open(Path.Combine(_dir, "v.kdbx"), parts, out _));
        var authority = vaults.InView.Authority;
        // Polls up to 200 times at 50 ms, about 10 s. If the authority never serves, the loop just
        // ends and the cast to Serving below throws.
        for (var i = 0; i < 200 && authority.Status is not AuthorityStatus.Serving; i++)
            await Task.Delay(50);
        // 32 random bytes in base64 stand for the browser's key. The pairing window must show
        // PairingCode.Of of this same key.
        var key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        // The browser side runs on another thread so that its request can wait while the pairing
        // window is answered on the UI thread.
        var asking = Task.Run(async () =>
        {
            await using var link = await BrowserLink.TryConnectAsync(((AuthorityStatus.Serving)authority.Status).Address, TimeSpan.FromSeconds(5), CancellationToken.None);
            return await link!.PairAsync(new BrowserPairRequest(key), CancellationToken.None);
        });
        PairingViewModel? shown = null;
        // AnswerAsync reports which window was asked. The callback names the pairing and allows it
        // once, and the name becomes the pairing's listed name.
        Assert.Equal(nameof(PairingWindow), await PromptTests.AnswerAsync(channel!, model =>
        {
            // Kept so that the code shown in the window can be compared after the reply.
            shown = (PairingViewModel)model;
            shown.Name = "Desk Chrome";
            shown.AllowOnceCommand.Execute(null);
        }));

        var reply = await asking;
        // Checks the shown code, the reply's outcome and the name the reply carries, all in one
        // tuple.
        Assert.Equal((PairingCode.Of(key), BrowserOutcome.Done, "Desk Chrome"), (shown.Code, reply!.Outcome, reply.Pairing));
        // A new settings view model over the same authority must already see the pairing.
        using var pairings = new BrowserFillViewModel(authority);
        Assert.Equal("Desk Chrome", Assert.Single(pairings.Rows).Name);
        return 0;
    });

    [Fact]
    public void A_login_saved_for_the_site_answers_its_subdomain_and_not_a_look_alike()
    {
        using var vault = Create();
        vault.CreateEntryAtPath(new VaultEntry
        {
            Title = "Example", GroupPath = "Web", Username = "ann", Password = "s3cret", Url = "https://example.com",
        });
        // The browser is offered what the file holds, so the item is saved first.
        vault.Save();

        // The item is saved for example.com, so login.example.com counts as the same site.
        var found = Assert.Single(Found(vault, "https://login.example.com"));
        Assert.Equal("ann", found.Username);
        // This host only begins with the saved site's name; it ends in evil.test and must not
        // match.
        Assert.Empty(Found(vault, "https://login.example.com.evil.test"));
        // A digit 1 in place of the letter l makes a different host, which must not match.
        Assert.Empty(Found(vault, "https://examp1e.com"));
        // A public suffix is nobody's site: co.uk's own page is refused.
        Assert.False(LoginLookup.TryRead("https://co.uk", string.Empty, false, out _, out var refusal));
        Assert.Equal(LookupRefusal.PublicSuffix, refusal);
    }

    [Fact]
    public void A_removed_pairing_is_no_longer_vouched_for()
    {
        using var vault = Create();
        var pairings = BrowserPairings.In(Path.Combine(_dir, "home"));
        // Hands the pairings a vault to edit. The callback saves only when the edit reports a
        // change, and it answers Saved in both cases.
        PairingVault held = new(vault, edit =>
        {
            if (edit(vault)) vault.Save();
            return AgentSave.Saved;
        });
        var key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        var chrome = BrowserIdentity.ChromeWebStore;

        // The name given here is the pairing's Id, as the List check below shows.
        Assert.True(pairings.TryAdd([held], "Chrome on desk", chrome, key, DateTimeOffset.UtcNow, out var problem), problem);
        Assert.Equal("Chrome on desk", Assert.Single(pairings.List([vault])).Id);
        // Verification needs the same name, browser identity and key that were added.
        Assert.Equal(PairingCheck.Valid, pairings.Verify([vault], "Chrome on desk", chrome, key, out _));

        Assert.True(pairings.TryRemove([held], "Chrome on desk", out _, out problem), problem);
        Assert.Empty(pairings.List([vault]));
        // Once the pairing is removed it is reported as Unknown, not as a mismatch.
        Assert.Equal(PairingCheck.Unknown, pairings.Verify([vault], "Chrome on desk", chrome, key, out _));
    }

    [Fact]
    public void Turning_the_host_on_writes_each_browsers_manifest_where_it_reads_it_and_off_removes_it()
    {
        var home = Directory.CreateDirectory(Path.Combine(_dir, "home")).FullName;
        // An empty file named qualelia in _dir stands for the program. Each manifest must name its
        // path.
        File.WriteAllText(Path.Combine(_dir, "qualelia"), "");
        // Only HOME is answered, and the paths below follow the Linux layout.
        var places = HostPlaces.From(name => name == "HOME" ? home : null, McpClientPlatform.Linux);
        // No command link is passed here, unlike the next test, so the manifests name the program
        // file itself.
        Assert.True(HostProgram.TryForTheApp(null, _dir, null!, null, out var program, out var error), error);
        var rows = new BrowserHostsViewModel(new BrowserHosts(places, null, program), string.Empty);
        string[] manifests =
        [
            Path.Combine(home, ".config", "chromium", "NativeMessagingHosts", "com.qualelia.browser.json"),
            Path.Combine(home, ".mozilla", "native-messaging-hosts", "com.qualelia.browser.json"),
        ];

        // The same command turns a row on or off; calling it twice for a browser turns it on and
        // then off again.
        void Toggle(HostBrowser browser) => rows.ChangeCommand.Execute(rows.Rows.Single(row => row.Browser == browser));

        Toggle(HostBrowser.Chromium);
        Toggle(HostBrowser.Firefox);
        Assert.All(manifests, manifest => Assert.Contains(Path.Combine(_dir, "qualelia"), File.ReadAllText(manifest)));
        Assert.True(rows.Rows.Single(row => row.Browser == HostBrowser.Firefox).IsOn);

        Toggle(HostBrowser.Chromium);
        Toggle(HostBrowser.Firefox);
        Assert.All(manifests, manifest => Assert.False(File.Exists(manifest)));
        // The message is the one left by the last toggle, Firefox going off.
        Assert.Equal("Firefox no longer starts qualelia. LibreWolf reads the same setting, so it is off too.", rows.Message);
    }

    [Fact]
    public void Turning_the_host_on_makes_the_missing_command_link_that_the_manifest_names()
    {
        var home = Directory.CreateDirectory(Path.Combine(_dir, "home")).FullName;
        Assert.True(SemanticVersion.TryParse("1.2.0", out var version));
        // The link points at an AppImage path in _dir and lives under the temporary home.
        var link = new LinuxCliLink(home, new CliTarget(Path.Combine(_dir, "Qualelia.AppImage"), ThroughAppImage: true), version, null);
        var places = HostPlaces.From(name => name == "HOME" ? home : null, McpClientPlatform.Linux);
        // With a link given, the host program is reached through it rather than through the
        // AppImage path.
        Assert.True(HostProgram.TryForTheApp(link, _dir, null!, null, out var program, out var error), error);
        var rows = new BrowserHostsViewModel(new BrowserHosts(places, null, program), string.Empty);

        rows.ChangeCommand.Execute(rows.Rows.Single(row => row.Browser == HostBrowser.Firefox));
        // The Firefox manifest names the link's path, not the AppImage.
        Assert.Contains(link.LinkPath, File.ReadAllText(Path.Combine(home, ".mozilla", "native-messaging-hosts", "com.qualelia.browser.json")));
        // Turning the host on has made the link, and it now points at this copy.
        Assert.Equal(CliLinkState.ThisCopy, link.Read().State);
    }
}
