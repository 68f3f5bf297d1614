/*
 * The Agents area through the app's own classes: an unlocked vault served on a real pipe by the
 * Core's SessionServer, its audit log at the vault's place in the home; the activity log screen
 * lists the requests and checks the log's chain, which fails once a line is changed; a scoped token
 * made on the tokens page is shown once, gets a project stage's variables over the pipe, and is
 * refused after Revoke, its Reveal button saying whether it shows; with two AI tools' config
 * folders in a temporary HOME the Agents screen lists both, and an agent that attaches while the
 * shell shows the Agents place is listed without leaving it; a kind of value moved from Ask to
 * Allow on the rules card is released without a prompt; an "Always" answer remembered for an agent
 * is removed in its settings, and it is asked again.
 */
using Avalonia.Controls;
using Qualelia.App.Clipboard;
using Qualelia.App.Controls;
using Qualelia.App.Navigation;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.App.Views;
using Qualelia.Core;
using Qualelia.Core.Agents;
using Qualelia.Core.Approval;
using Qualelia.Core.Audit;
using Qualelia.Core.Clients;
using Qualelia.Core.Internal;
using Qualelia.Core.Ipc;
using Qualelia.Core.Ownership;
using Qualelia.Core.Processes;

namespace Qualelia.Tests;

public sealed class AgentsTests : IDisposable
{
    /// <summary>
    /// Holds the vault file, the session's home and, in one test, a stand-alone user folder;
    /// Dispose deletes the whole tree recursively.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("qualelia-agents-").FullName;
    private readonly AppVaultSession _session;
    private readonly string _log;

    public AgentsTests()
    {
        // Set before Create so the vault made below uses it; it is a static setting, and nothing
        // here sets it back.
        TestKeyDerivation.Cheap = true;
        _session = new AppVaultSession(Path.Combine(_dir, "home"));
        // The same password goes in both password arguments; the failure text is only shown if
        // Create returns anything other than Created.
        var created = _session.Create(Path.Combine(_dir, "v.kdbx"), "correct horse", "correct horse", null, out var failure);
        Assert.True(created == VaultCreationOutcome.Created, failure);
        // The audit path is derived from the session's identity, which exists only once Create has
        // succeeded; its folder is made so the server in OverThePipeAsync can write the log there
        // and LogViewModel can read it.
        _log = QualeliaHome.AuditPath(_session.Home, _session.Identity!);
        Directory.CreateDirectory(Path.GetDirectoryName(_log)!);
    }

    public void Dispose()
    {
        // The session is disposed before the directory goes, since the vault file and home both
        // live inside _dir.
        _session.Dispose();
        Directory.Delete(_dir, true);
    }

    /// <summary>The app's authority over the session, once it serves; and a request for GitHub's password over its pipe.</summary>
    private AppAuthority Serve(IApprovalChannel channel)
    {
        // Adds the GitHub entry, with password "s3cret", before the authority starts, so
        // AskForGitHubAsync has something to release.
        _session.Write(vault => { vault.CreateEntryAtPath(new VaultEntry { Title = "GitHub", Password = "s3cret" }); return true; }, made => made);
        // Every prompt goes to the given channel, so a test can count what it was shown through
        // channel.Shown.
        var authority = new AppAuthority(_session, null, () => channel);
        // The authority reaches Serving asynchronously; this waits up to ten seconds, because
        // AskForGitHubAsync casts Status to Serving to find the pipe address, and that cast throws
        // in any other state.
        Assert.True(SpinWait.SpinUntil(() => authority.Status is AuthorityStatus.Serving, TimeSpan.FromSeconds(10)));
        return authority;
    }

    private static async Task<CredentialReply?> AskForGitHubAsync(AppAuthority authority)
    {
        // The null-forgiving use of client assumes the connection succeeds within five seconds; a
        // failed connect ends the test with a null dereference.
        await using var client = await ApproverClient.TryConnectAsync(((AuthorityStatus.Serving)authority.Status).Address, TimeSpan.FromSeconds(5), CancellationToken.None);
        // Attaching comes first because the request must carry the session that attach returns;
        // the label "tester" is what AgentSettingsViewModel is later asked about.
        var attached = await client!.AttachAsync(new AttachRequest(string.Empty) { Client = new AttachClient("test", "1", "tester") }, CancellationToken.None);
        return await client.RequestAsync(new CredentialRequest("GitHub", "password", "deploy") { Session = attached!.Session!, ClientLabel = "tester" }, CancellationToken.None);
    }

    /// <summary>Sends each request over the vault's pipe, attached as "tester", and returns the replies.</summary>
    private async Task<List<object?>> OverThePipeAsync(params Func<string, object>[] requests)
    {
        // Twelve hex characters of a fresh Guid give each call its own pipe name, so a test that
        // calls this twice never meets its earlier server.
        var pipe = "qualelia-test-" + Guid.NewGuid().ToString("N")[..12];
        // The lifetime is captured once for the server, while CurrentLifetime reads the session's
        // lifetime live on each call.
        var lifetime = _session.Lifetime!;
        // The server approves each prompt once and uses the default rules, and it appends to _log,
        // the same file the first test's LogViewModel reads.
        using var server = SessionServer.Listen(pipe, new SessionServerOptions
        {
            Vault = _session.Identity!, Lifetime = lifetime, CurrentLifetime = () => _session.Lifetime,
            UnlockedFor = held => held is null ? null : _session.UnlockedFor(held), Channel = new ScriptedChannel(ApprovalAnswer.ApprovedOnce),
            Rules = IAgentRules.Defaults, Audit = () => new AuditLog(_log), AuditPath = _log, LockNow = () => { },
        });
        // A 20 second cap cancels both the server and the client if an exchange hangs, instead of
        // stalling the test.
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        // The server runs in the background; it is awaited only after cancellation, so it has shut
        // down before the replies are returned.
        var serving = server.RunAsync(stop.Token);
        var replies = new List<object?>();
        // The client is disposed at the end of this block, before the server is cancelled.
        await using (var client = await ApproverClient.TryConnectAsync(pipe, TimeSpan.FromSeconds(5), stop.Token))
        {
            var attached = await client!.AttachAsync(new AttachRequest(string.Empty) { Client = new AttachClient("test", "1", "tester") }, stop.Token);
            foreach (var request in requests)
            {
                // Each request factory receives the attached session, so every request belongs to
                // this one attach; ExchangeAsync returns the raw reply, and TryDecode turns it
                // into the typed object the caller later casts, such as EnvReply.
                ApproverProtocol.TryDecode((await client.ExchangeAsync(request(attached!.Session!), stop.Token))!, out var reply);
                replies.Add(reply);
            }
        }

        await stop.CancelAsync();
        await serving;
        return replies;
    }

    [Fact]
    public async Task The_activity_log_lists_the_requests_and_its_check_fails_once_a_line_is_changed()
    {
        // One credential request and one env request with a token that does not parse; each
        // becomes a log line, which is why exactly two rows are expected.
        await OverThePipeAsync(
            session => new CredentialRequest("GitHub", "password", "deploy the site") { Session = session, ClientLabel = "tester" },
            session => new TokenEnvRequest { Session = session, Token = "not-a-token", Project = "web", Profile = "dev" });

        var log = new LogViewModel(_log);
        Assert.Equal(2, log.Rows.Count);
        Assert.Contains(log.Rows, row => row.Caller == "tester" && row.Subject == "GitHub" && row.Danger);
        // The chain is only checked when VerifyCommand runs, so it runs again after the file is
        // edited.
        log.VerifyCommand.Execute(null);
        Assert.True(log.IsIntact, log.Integrity);

        // Changing the stored reason text in the raw file means that line no longer matches its
        // place in the chain; the check then reports exactly one finding, and a row is marked
        // Edited.
        File.WriteAllText(_log, File.ReadAllText(_log).Replace("deploy the site", "deploy the moon"));
        log.VerifyCommand.Execute(null);
        Assert.False(log.IsIntact);
        Assert.Single(log.Findings);
        Assert.Contains(log.Rows, row => row.Edited);
    }

    [Fact]
    public async Task A_scoped_token_is_shown_once_gets_its_stage_and_is_refused_after_revoke()
    {
        // Stores API_KEY=k-123 under project "web", profile "dev" in one vault write, planned and
        // then applied.
        _session.Write(vault => new EnvStore(vault).TryApply(new EnvStore(vault).Plan("web", "dev", [new EnvVariable("API_KEY", "k-123")], null), out _), applied => applied);
        var board = new TestClipboard();
        // The countdown wraps the test clipboard, so the copied text can be read back from
        // board.Text.
        using var clipboard = new ClipboardCountdown(board, TimeProvider.System);
        var tokens = new ScopedTokensViewModel(_session, clipboard);
        // The token is made by the form flow: start a new one, name it "ci", give it a scope that
        // reads everything under web/dev, then create it.
        tokens.StartNewCommand.Execute(null);
        tokens.TokenName = "ci";
        tokens.Scope = "read:web/dev/*";
        tokens.CreateCommand.Execute(null);
        Assert.Null(tokens.FormError);
        // The minted value can be read only until Done; after Done, HasMinted is false and the
        // only row's preview must not contain the full token.
        var token = tokens.Minted!.Reveal()!;
        await tokens.CopyCommand.ExecuteAsync(null);
        Assert.Equal(token, board.Text);
        tokens.DoneCommand.Execute(null);
        Assert.False(tokens.HasMinted);
        var row = Assert.Single(tokens.Tokens);
        Assert.DoesNotContain(token, row.Preview);

        Func<string, object> ask = session => new TokenEnvRequest { Session = session, Token = token, Project = "web", Profile = "dev" };
        // A fresh server over a new pipe resolves the token against the vault and returns exactly
        // the one stored variable.
        var granted = (EnvReply)(await OverThePipeAsync(ask))[0]!;
        Assert.True(EnvOutcome.Resolved == granted.Set.Outcome, granted.Reason);
        Assert.Equal([new EnvVariable("API_KEY", "k-123")], granted.Set.Variables);

        // Revoking takes two steps, ask and confirm; Tokens[0] is the same row, since it was the
        // only token.
        tokens.AskRevokeCommand.Execute(row);
        tokens.ConfirmRevokeCommand.Execute(tokens.Tokens[0]);
        Assert.True(tokens.IsEmpty);
        // The same request over another new server is refused as Unauthorized once the token is
        // revoked.
        var refused = (EnvReply)(await OverThePipeAsync(ask))[0]!;
        Assert.Equal(EnvOutcome.Unauthorized, refused.Set.Outcome);
    }

    [Fact]
    public async Task The_made_tokens_Reveal_button_says_whether_the_token_shows()
    {
        var tokens = new ScopedTokensViewModel(_session);
        tokens.StartNewCommand.Execute(null);
        (tokens.TokenName, tokens.Scope) = ("ci", "read:web/dev/*");
        tokens.CreateCommand.Execute(null);
        // The view is built, shown and read inside Headless.Run, which returns the pair of button
        // captions taken inside it.
        var words = await Headless.Run(() =>
        {
            var view = new ScopedTokensView { DataContext = tokens };
            var window = new Window { Content = view, Width = 900, Height = 600 };
            window.Show();
            var reveal = view.FindControl<RevealButton>("RevealToken")!;
            // Toggling the minted value shows it, so the button's caption is read while the token
            // shows; after Done the caption is read again.
            view.FindControl<RevealedValue>("MintedToken")!.Toggle();
            var shown = reveal.Content;
            tokens.DoneCommand.Execute(null);
            window.Close();
            return (shown, reveal.Content);
        });
        // The expected pair is Hide while the token shows, then Reveal once it is gone.
        Assert.Equal(((object?)Strings.Hide, (object?)Strings.Reveal), words);
    }

    [Fact]
    public async Task The_Agents_screen_lists_the_AI_tools_whose_config_folders_are_in_HOME()
    {
        // This "user" folder stands apart from the vault's home and serves as the HOME searched
        // for tool folders.
        var home = Directory.CreateDirectory(Path.Combine(_dir, "user")).FullName;
        // The two folders are expected to be found as "vscode" and "cursor".
        Directory.CreateDirectory(Path.Combine(home, ".config", "Code", "User"));
        Directory.CreateDirectory(Path.Combine(home, ".cursor"));
        var machine = ClientsTests.Machine(home);
        using var authority = new AppAuthority(_session, null, () => new ScriptedChannel(ApprovalAnswer.ApprovedOnce));
        // The MCP bridge target always comes back empty with the reason "not here".
        using var agents = new AgentActivityViewModel(authority, null, machine, new SystemProcessRunner(), () => new McpBridgeTargetResult(null, "not here"));

        await agents.LookAsync();

        // The ids are sorted, so the order in which the tools are found does not matter.
        Assert.Equal(["cursor", "vscode"], agents.Found.Select(row => row.Tool!.Id).Order());
        Assert.Same(AgentListHeading.Found, agents.Items[0]);
        Assert.All(agents.Found, row => Assert.True(row.OffersConnect));
        var listed = await Headless.Run(() =>
        {
            var view = new AgentActivityView { DataContext = agents };
            var window = new Window { Content = view, Width = 900, Height = 600 };
            window.Show();
            var count = view.FindControl<ListBox>("AgentRows")!.ItemCount;
            window.Close();
            return count;
        });
        // Three items: the Found heading plus the two tool rows in the AgentRows list.
        Assert.Equal(3, listed);
    }

    [Fact]
    public async Task The_Agents_place_lists_an_agent_that_attaches_while_it_shows()
    {
        var listed = await Headless.RunAsync(async () =>
        {
            // Each opened vault gets a new session in the same home, and an authority whose
            // channel approves once.
            using var vaults = new OpenVaults(_session, () => new AppVaultSession(_session.Home), (_, session) => new AppAuthority(session, null, () => new ScriptedChannel(ApprovalAnswer.ApprovedOnce)));
            using var shell = new ShellViewModel(_session);
            shell.Serve(vaults);
            var window = new Window { Width = 1100, Height = 720, Content = new ShellView { DataContext = shell } };
            window.Show();
            // Navigating to the AgentActivity place is what makes shell.Content that page's view
            // model.
            shell.Current = Destinations.Of(DestinationKind.AgentActivity);
            var agents = (AgentActivityViewModel)shell.Content!;
            var authority = vaults.InView.Authority;
            // Waits at most 200 × 50 ms = 10 s, until the page has finished looking and the
            // in-view vault's authority serves, because the cast below needs Serving.
            for (var i = 0; i < 200 && (agents.IsLooking || authority.Status is not AuthorityStatus.Serving); i++)
                await Task.Delay(50);
            await using var client = await ApproverClient.TryConnectAsync(((AuthorityStatus.Serving)authority.Status).Address, TimeSpan.FromSeconds(5), CancellationToken.None);
            await client!.AttachAsync(new AttachRequest(string.Empty) { Client = new AttachClient("test", "1", "tester") }, CancellationToken.None);
            // The page reads again every two seconds while it shows.
            for (var i = 0; i < 100 && !agents.Items.OfType<AgentRow>().Any(row => row.Title == "tester"); i++)
                await Task.Delay(50);
            window.Close();
            // The result is read once more after the window closes, so a row that appeared on the
            // last wait still counts.
            return agents.Items.OfType<AgentRow>().Any(row => row.Title == "tester");
        });
        Assert.True(listed);
    }

    [Fact]
    public async Task A_kind_moved_from_Ask_to_Allow_on_the_rules_card_is_released_without_a_prompt()
    {
        // Every prompt is denied, so a release after the rule change can only come from the rule,
        // not from the channel.
        var channel = new ScriptedChannel(ApprovalAnswer.Denied);
        using var authority = Serve(channel);
        var rules = new AgentRulesViewModel(authority);
        // Looks up the choice for one rule on the Password row of the rules card.
        CategoryChoice Choice(CategoryRule rule) =>
            rules.Rows.Single(row => row.Category == FieldCategory.Password).Choices.Single(choice => choice.Rule == rule);
        // Password starts at Ask, so the first request prompts and is denied.
        Assert.True(Choice(CategoryRule.Ask).IsChosen);
        Assert.Equal(AuditDecision.Denied, (await AskForGitHubAsync(authority))?.Decision);

        // Choosing Allow does not apply at once; it waits on a confirmation step, and
        // rules.Message explains if the choice did not take.
        rules.ChooseCommand.Execute(Choice(CategoryRule.Allow));
        Assert.True(rules.IsConfirming);
        rules.ConfirmGrantCommand.Execute(null);
        Assert.True(Choice(CategoryRule.Allow).IsChosen, rules.Message);

        var reply = await AskForGitHubAsync(authority);
        Assert.Equal(AuditDecision.Granted, reply?.Decision);
        Assert.Equal("s3cret", reply?.Value);
        // Still only one prompt shown: the second request was released by the rule, without
        // asking.
        Assert.Single(channel.Shown);
    }

    [Fact]
    public async Task An_answer_remembered_for_an_agent_is_removed_in_its_settings()
    {
        var channel = new ScriptedChannel(ApprovalAnswer.AlwaysAllowed);
        using var authority = Serve(channel);
        // The first request prompts and is answered Always; the second reuses that answer, so only
        // one prompt is shown.
        Assert.Equal(AuditDecision.Granted, (await AskForGitHubAsync(authority))?.Decision);
        await AskForGitHubAsync(authority);
        Assert.Single(channel.Shown);

        // Settings are opened for the agent by its attach label, "tester".
        using var settings = new AgentSettingsViewModel(authority, "tester");
        var remembered = Assert.Single(settings.Remembered);
        settings.RemoveCommand.Execute(remembered);
        Assert.Empty(settings.Remembered);

        await AskForGitHubAsync(authority);
        // With the remembered answer removed, the next request prompts again, bringing the count
        // to two.
        Assert.Equal(2, channel.Shown.Count);
    }
}
