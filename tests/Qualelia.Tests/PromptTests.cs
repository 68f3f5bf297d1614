/*
 * Agents ask over the pipe and the person answers in prompt windows: the app's SessionHost serves an
 * unlocked vault (a project "web" with a "dev" stage, two items named GitHub, an item "Old"), a
 * request goes through the Core's ApproverClient, the WindowApprovalChannel opens the prompt window
 * for its kind (with the agent's name), and the window's own commands answer it; refusals are lines
 * of the audit log too. A shell load is asked of the authority directly, as the terminal's lineage
 * (qualelia started by a bash) cannot be had over a test socket.
 * A lock request is posted to the UI thread as the app's own (AppAuthority.RequestLock); a password
 * kind the rules block is refused with no window, alone or in a linked set.
 */
using Qualelia.App.Notifications;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.Core;
using Qualelia.Core.Agents;
using Qualelia.Core.Audit;
using Qualelia.Core.Editing;
using Qualelia.Core.Internal;
using Qualelia.Core.Ipc;

namespace Qualelia.Tests;

/// <summary>
/// Each instance stands up a SessionHost on its own pipe name over a vault seeded in the
/// constructor, with one WindowApprovalChannel that the host gets for every prompt. Requests are
/// built as functions of the session id, so ExchangeAsync can connect and attach first and then
/// fill the id in. AskAsync sends on a pool thread while AnswerAsync waits on the channel for a
/// window and answers it through its view model; the reply only arrives once that answer is given.
/// Tests that expect no window use SendAsync or ExchangeAsync alone, and rule changes go through
/// _host.ChangeRules mid-test. Replies, the vault and the audit file are checked after the headless
/// run.
/// </summary>
public sealed class PromptTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("qualelia-prompts-").FullName;
    /// <summary>
    /// Prefix plus the first 12 of the 32 hex digits of a GUID in "N" form, so instances running at
    /// once do not share a pipe.
    /// </summary>
    private readonly string _pipe = "qualelia-test-" + Guid.NewGuid().ToString("N")[..12];
    private readonly AppVaultSession _session;
    /// <summary>
    /// The host's factory returns this same instance every time, which is what lets AnswerAsync
    /// watch its Showing window.
    /// </summary>
    private readonly WindowApprovalChannel _channel = new();
    private readonly SessionHost _host;

    public PromptTests()
    {
        // Set before Create so the vault made next uses it; it stays set for later tests.
        TestKeyDerivation.Cheap = true;
        _session = new AppVaultSession(Path.Combine(_dir, "home"));
        Assert.Equal(VaultCreationOutcome.Created, _session.Create(Path.Combine(_dir, "v.kdbx"), "pw", "pw", null, out var failure));
        var vault = _session.Unlocked!;
        var store = new EnvStore(vault);
        // Plans stage "dev" of project "web" with two variables and applies it; the variables
        // resolve later in this order.
        Assert.True(store.TryApply(store.Plan("web", "dev", [new("API_URL", "http://localhost"), new("TOKEN", "t0k")], null), out var message), message);
        // The two items share a title in groups Work and Home, so a title-only request is
        // ambiguous and a search returns both.
        vault.CreateEntryAtPath(new VaultEntry { Title = "GitHub", GroupPath = "Work", Password = "work-pw" });
        vault.CreateEntryAtPath(new VaultEntry { Title = "GitHub", GroupPath = "Home", Password = "home-pw" });
        // No group path, so the tests name it as EntryName(string.Empty, "Old") or just "Old".
        vault.CreateEntryAtPath(new VaultEntry { Title = "Old", Password = "x" });
        // Saved after the seeding and before the host is built.
        vault.Save();
        // A lock asked over the pipe goes through AppAuthority.RequestLock, which posts it to the
        // UI thread rather than locking on the pipe's thread.
        _host = new SessionHost(_session, _pipe, () => _channel, AppAuthority.RequestLock(_session, UiThread.Post), false);
    }

    public void Dispose()
    {
        // The host stops before the session it serves is disposed, and the directory holding the
        // vault goes last.
        _host.Dispose();
        _session.Dispose();
        Directory.Delete(_dir, true);
    }

    /// <summary>Sends <paramref name="request"/> over the pipe, lets <paramref name="answer"/> answer the window that comes up, and returns its type and the reply.</summary>
    private async Task<(string Window, object? Reply)> AskAsync(Func<string, object> request, Action<PromptViewModel> answer)
    {
        // The agent's side runs off the UI thread, as an agent's process would.
        var sending = Task.Run(() => SendAsync(request));
        // Runs on the caller's thread while the send is still waiting, so the window can be
        // answered before the reply is awaited.
        var window = await AnswerAsync(_channel, answer);
        return (window, await sending);
    }

    /// <summary>Sends <paramref name="request"/> over the pipe, attached as "tester", and returns the reply.</summary>
    private async Task<object?> SendAsync(Func<string, object> request)
    {
        // A frame that does not decode leaves reply at its default, which the callers' type
        // asserts then reject.
        ApproverProtocol.TryDecode((await ExchangeAsync(request))!, out var reply);
        return reply;
    }

    /// <summary>Sends <paramref name="request"/> over the pipe, attached as "tester", and returns the reply frame as it came.</summary>
    private async Task<byte[]?> ExchangeAsync(Func<string, object> request)
    {
        // The host starts serving asynchronously, so this waits up to 100 × 50 ms, five seconds,
        // for it.
        for (var i = 0; i < 100 && _host.Serving is null; i++)
            await Task.Delay(50);
        // One 30-second budget covers connect, attach and exchange, so a stuck host fails the test
        // instead of hanging it.
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        // Connecting gives up after five seconds; a null client then throws at the dereference
        // below.
        await using var client = await ApproverClient.TryConnectAsync(_pipe, TimeSpan.FromSeconds(5), stop.Token);
        // The attach reply carries the session id that request stamps into the request it builds.
        var attached = await client!.AttachAsync(new AttachRequest(string.Empty) { Client = new AttachClient("test", "1", "tester") }, stop.Token);
        return await client.ExchangeAsync(request(attached!.Session!), stop.Token);
    }

    /// <summary>Waits for <paramref name="channel"/>'s prompt window, lets it arm, and answers it through its view model.</summary>
    internal static async Task<string> AnswerAsync(WindowApprovalChannel channel, Action<PromptViewModel> answer)
    {
        // Waits up to 200 × 50 ms, ten seconds, for the host to ask the channel for a window.
        for (var i = 0; i < 200 && channel.Showing is null; i++)
            await Task.Delay(50);
        var shown = channel.Showing!;
        var model = (PromptViewModel)shown.DataContext!;
        // Marked as in front, then the wait runs ArmDelay plus 100 ms so the window's commands are
        // armed before the answer runs.
        model.IsInFront = true;
        await Task.Delay(PromptViewModel.ArmDelay + TimeSpan.FromMilliseconds(100));
        answer(model);
        // The runtime type name is what the tests compare against window class names.
        return shown.GetType().Name;
    }

    private static void Allow(PromptViewModel model) => model.AllowOnceCommand.Execute(null);

    [Fact]
    public async Task A_search_by_text_finds_the_items_it_names_and_is_logged()
    {
        // Empty text fields apart from the search term; no window is expected, so the raw frame is
        // read as JSON.
        var reply = await ExchangeAsync(session => new FindRequest([], "github", null, null, null) { ClientLabel = "tester", Session = session });

        var found = System.Text.Json.JsonDocument.Parse(reply!).RootElement.GetProperty("found").EnumerateArray();
        // Each found row is joined as group/title, and Home comes before Work.
        Assert.Equal(["Home/GitHub", "Work/GitHub"], found.Select(row => row.GetProperty("group").GetString() + "/" + row.GetProperty("title").GetString()));
        Assert.Contains("find_access", File.ReadAllText(QualeliaHome.AuditPath(_session.Home, _session.Identity!)));
    }

    [Fact]
    public async Task A_search_gives_no_username_once_the_rules_turn_usernames_off()
    {
        // Added after the constructor's save, straight into the unlocked vault.
        _session.Unlocked!.CreateEntryAtPath(new VaultEntry { Title = "Mail", Username = "alice", Password = "m" });
        Func<string, object> find = session => new FindRequest([], "mail", null, null, null) { ClientLabel = "tester", Session = session };
        // By default the username is in the reply as a JSON string.
        Assert.Contains("\"alice\"", System.Text.Encoding.UTF8.GetString((await ExchangeAsync(find))!));

        // Changed is true only if the rules for every agent really changed.
        Assert.True(_host.ChangeRules("every agent", rules => rules with { ShowsUsername = false }).Changed);
        Assert.DoesNotContain("alice", System.Text.Encoding.UTF8.GetString((await ExchangeAsync(find))!));
    }

    [Fact]
    public async Task A_host_search_shows_origins_and_links_only_once_the_rules_turn_hosts_on()
    {
        _session.Unlocked!.CreateEntryAtPath(new VaultEntry { Title = "Repo", Url = "https://github.com/", Password = "r" });
        _session.Unlocked!.CreateEntryAtPath(new VaultEntry { Title = "Gist", Url = "https://gist.github.com/", Password = "g" });
        // Empty text and a host of "github.com", so both the exact site and its subdomain item
        // match.
        Func<string, object> find = session => new FindRequest([], string.Empty, "github.com", null, null) { ClientLabel = "tester", Session = session };
        var hidden = System.Text.Encoding.UTF8.GetString((await ExchangeAsync(find))!);
        // Titles come back but no URL does while linked hosts are off.
        Assert.Contains("\"Gist\"", hidden);
        Assert.DoesNotContain("https://", hidden);

        Assert.True(_host.ChangeRules("every agent", rules => rules with { ShowsLinkedHosts = true }).Changed);
        var shown = System.Text.Encoding.UTF8.GetString((await ExchangeAsync(find))!);
        Assert.Contains("https://gist.github.com", shown);
        Assert.Contains("\"site\"", shown);
    }

    [Fact]
    public async Task An_env_request_for_a_project_stage_is_allowed_in_its_window_and_gets_the_values()
    {
        // Allow answers the window once; the env reply then holds the resolved stage.
        var (window, reply) = await Headless.RunAsync(() => AskAsync(session => new EnvRequest
        {
            Session = session, Project = "web", Profile = "dev", Command = ["make", "deploy"], Directory = _dir,
        }, Allow));

        Assert.Equal("EnvApprovalWindow", window);
        var env = Assert.IsType<EnvReply>(reply);
        Assert.Equal(EnvOutcome.Resolved, env.Set.Outcome);
        Assert.Equal([new EnvVariable("API_URL", "http://localhost"), new EnvVariable("TOKEN", "t0k")], env.Set.Variables);
        // The audit line names the stage as env/web/dev.
        Assert.Contains("env/web/dev", File.ReadAllText(QualeliaHome.AuditPath(_session.Home, _session.Identity!)));
    }

    [Fact]
    public async Task A_run_with_a_projects_stage_is_allowed_in_the_run_window_and_recorded()
    {
        var (window, reply) = await Headless.RunAsync(() => AskAsync(session => new RunRequest
        {
            Session = session, Project = "web", Profile = "dev", Command = ["make", "deploy"], Reason = "deploy the site", ClientLabel = "tester",
        }, model =>
        {
            // Asserted inside the answer, while the run window still lists the variable names it
            // will hand out.
            Assert.Equal(["API_URL", "TOKEN"], ((RunApprovalViewModel)model).Variables.Select(row => row.Name));
            Allow(model);
        }));

        Assert.Equal("RunApprovalWindow", window);
        var run = Assert.IsType<RunReply>(reply);
        // Method Prompt says a window decided it, and Recorded says it reached the audit log.
        Assert.Equal((EnvOutcome.Resolved, AuditMethod.Prompt, true), (run.Set.Outcome, run.Method, run.Recorded));
        Assert.Equal(2, run.Set.Variables.Count);
    }

    [Fact]
    public async Task A_plain_password_is_not_called_protected_and_offers_always_allow()
    {
        var (_, reply) = await Headless.RunAsync(() => AskAsync(session => new CredentialRequest("Work/GitHub", "password", "deploy") { Session = session, ClientLabel = "tester" }, model =>
        {
            // A plain password is not marked protected and still offers an always-allow choice.
            Assert.Equal((false, true), (((ApprovalViewModel)model).Protected, model.OffersAlways));
            Allow(model);
        }));

        Assert.Equal("work-pw", ((CredentialReply)reply!).Value);
    }

    [Fact]
    public async Task An_attachment_asked_for_by_name_is_named_in_its_window_and_given()
    {
        // Attaches the UTF-8 bytes of "hello" to the root item as note.txt.
        Assert.True(_session.Unlocked!.AddAttachment(new EntryName(string.Empty, "Old"), "note.txt", new MemoryStream("hello"u8.ToArray()), out _));
        var (window, reply) = await Headless.RunAsync(() => AskAsync(session => new CredentialRequest("Old", "password", "read the note")
        {
            Session = session, ClientLabel = "tester", Attachment = "note.txt",
        }, model =>
        {
            // The window names the field as the attachment rather than the password the request
            // also carries.
            Assert.Equal("attachment note.txt", ((ApprovalViewModel)model).Field);
            Allow(model);
        }));

        Assert.Equal("ApprovalWindow", window);
        Assert.Equal((AuditDecision.Granted, "hello"), (((CredentialReply)reply!).Decision, ((CredentialReply)reply!).Value));
    }

    [Fact]
    public async Task A_one_time_code_allowed_in_its_window_is_the_current_code()
    {
        // Writes the one-time-code field on the root item from an otpauth URI.
        Assert.True(_session.Unlocked!.SetFields(new EntryName(string.Empty, "Old"), [new FieldWrite(Qualelia.Core.Totp.TotpSpec.OtpField, "otpauth://totp/x?secret=JBFHX9CSUMMI2IFV", true)]));
        var (_, reply) = await Headless.RunAsync(() => AskAsync(session => new CredentialRequest("Old", "totp", "sign in") { Session = session, ClientLabel = "tester" }, Allow));

        var credential = Assert.IsType<CredentialReply>(reply);
        Assert.Matches("^[0-9]{6}$", credential.Value);
        // CodeSeconds is checked to lie between 1 and 30.
        Assert.InRange(credential.CodeSeconds, 1, 30);
    }

    [Fact]
    public async Task A_name_two_items_answer_to_opens_the_pick_and_the_picked_one_is_given()
    {
        // The bare title matches both same-named items, so the pick window opens instead of a
        // plain approval.
        var (window, reply) = await Headless.RunAsync(() => AskAsync(session => new CredentialRequest("GitHub", "password", "push the fix")
        {
            Session = session, ClientName = "test", ClientLabel = "tester",
        }, model =>
        {
            var pick = (ItemPickViewModel)model;
            // Picks the row whose details start with Home, whose password is home-pw.
            pick.Picked = pick.Rows.Single(row => row.Details.StartsWith("Home", StringComparison.Ordinal));
            Allow(model);
        }));

        Assert.Equal("ItemPickWindow", window);
        var credential = Assert.IsType<CredentialReply>(reply);
        Assert.Equal((AuditDecision.Granted, "home-pw"), (credential.Decision, credential.Value));
    }

    [Fact]
    public async Task A_value_typed_in_the_save_window_goes_into_the_stage_and_not_to_the_agent()
    {
        var (window, reply) = await Headless.RunAsync(() => AskAsync(session => new SaveRequest
        {
            Session = session, Project = "web", Environment = "dev", Key = "STRIPE_KEY", Reason = "store the new key", ClientLabel = "tester",
        }, model =>
        {
            // Typed one character at a time through the value field's Type method, as a person
            // would type it.
            foreach (var c in "sk_live_1")
                ((SaveValueViewModel)model).Value.Type(c);
            Allow(model);
        }));

        Assert.Equal("SaveValueWindow", window);
        Assert.Equal(AuditDecision.Granted, Assert.IsType<SaveReply>(reply).Decision);
        // The reply carries only a decision; the value is found in the stage in the vault.
        Assert.Contains(new EnvVariable("STRIPE_KEY", "sk_live_1"), EnvResolution.List(_session.Unlocked!, "web", "dev").Variables);
    }

    [Fact]
    public async Task Trashing_an_item_is_asked_in_the_item_change_window()
    {
        var (window, reply) = await Headless.RunAsync(() => AskAsync(session => new ItemChangeRequest
        {
            Session = session, Entry = "Old", Change = "move_to_recycle_bin", Reason = "it is retired", ClientLabel = "tester", Exposure = [],
        }, model =>
        {
            // The question ends by naming the item and the Trash.
            Assert.EndsWith("move Old to Trash?", ((ItemChangeViewModel)model).Question);
            Allow(model);
        }));

        Assert.Equal("ItemChangeWindow", window);
        Assert.Equal(AuditDecision.Granted, Assert.IsType<ItemChangeReply>(reply).Decision);
        // Granted means the item is gone from the entries read back.
        Assert.DoesNotContain(_session.Unlocked!.ReadEntries(), entry => entry.Title == "Old");
    }

    [Fact]
    public async Task A_linked_set_is_allowed_in_the_set_window_and_gets_every_value()
    {
        var (window, reply) = await Headless.RunAsync(() => AskAsync(session => new SetRequest
        {
            Session = session, Items = [new("Work/GitHub", "password"), new("Old", "password")], Reason = "sign in", Exposure = [], ClientLabel = "tester",
        }, model =>
        {
            // One field for each item in the set.
            Assert.Equal(2, ((SetApprovalViewModel)model).Fields.Count);
            Allow(model);
        }));

        Assert.Equal("SetApprovalWindow", window);
        var set = Assert.IsType<SetReply>(reply);
        Assert.Equal(AuditDecision.Granted, set.Decision);
        // Values come back in the order the items were asked for.
        Assert.Equal(["work-pw", "x"], set.Fields.Select(field => field.Value));
    }

    [Fact]
    public async Task A_terminal_edit_is_allowed_in_the_terminal_edit_window_and_written()
    {
        // The edit names the root item and carries its new password.
        var (window, reply) = await Headless.RunAsync(() => AskAsync(session => new EditRequest(new SetPassword(EntryName.Parse("Old"), NewSecret.Of("new-pw")))
        {
            Session = session,
        }, Allow));

        Assert.Equal("TerminalEditWindow", window);
        Assert.Equal(AuditDecision.Granted, Assert.IsType<EditReply>(reply).Decision);
        Assert.Equal("new-pw", _session.Unlocked!.ReadEntries().Single(entry => entry.Title == "Old").Password);
    }

    [Fact]
    public async Task The_agents_name_reaches_the_set_save_and_item_change_prompts()
    {
        var agents = await Headless.RunAsync(async () =>
        {
            var shown = new List<string>();
            // The requests run one after another, so only one window shows at a time; each answer
            // records the agent name the window shows and then denies.
            foreach (var request in new Func<string, object>[]
            {
                session => new SetRequest { Session = session, Items = [new("Work/GitHub", "password"), new("Old", "password")], Reason = "sign in", Exposure = [], ClientName = "claude" },
                session => new SaveRequest { Session = session, Item = "Old", Field = "password", Reason = "store it", ClientName = "claude" },
                session => new ItemChangeRequest { Session = session, Entry = "Old", Change = "move_to_recycle_bin", Reason = "retired", Exposure = [], ClientName = "claude" },
            })
                await AskAsync(request, model => { shown.Add(model.Agent); model.DenyCommand.Execute(null); });
            return shown;
        });

        Assert.Equal(["claude", "claude", "claude"], agents);
    }

    [Fact]
    public async Task An_added_item_without_username_url_or_notes_is_asked_and_written()
    {
        // Username, URL and notes are all null; only the password is given.
        await Headless.RunAsync(() => AskAsync(session => new EditRequest(new AddItem(EntryName.Parse("Work/GitLab"), null, null, null, NewSecret.Of("lab-pw"))) { Session = session }, Allow));

        Assert.Equal("lab-pw", _session.Unlocked!.ReadEntries().Single(entry => entry.Title == "GitLab").Password);
    }

    [Fact]
    public async Task A_variable_set_without_an_item_goes_to_the_stages_home_item()
    {
        // The empty item name sends the variable to the stage's own home item.
        await Headless.RunAsync(() => AskAsync(session => new EditRequest(new EnvSetKey("web", "dev", "STRIPE_KEY", string.Empty, NewSecret.Of("sk_1"))) { Session = session }, Allow));

        Assert.Contains(new EnvVariable("STRIPE_KEY", "sk_1"), EnvResolution.List(_session.Unlocked!, "web", "dev").Variables);
    }

    [Fact]
    public async Task A_denied_save_a_denied_edit_and_a_malformed_item_change_are_each_a_line_of_the_log()
    {
        var (change, unreasoned) = await Headless.RunAsync(async () =>
        {
            static void Deny(PromptViewModel model) => model.DenyCommand.Execute(null);
            await AskAsync(session => new SaveRequest { Session = session, Item = "Old", Field = "password", Reason = "store it", ClientLabel = "tester" }, Deny);
            await AskAsync(session => new EditRequest(new SetPassword(EntryName.Parse("Old"), NewSecret.Of("new-pw"))) { Session = session }, Deny);
            // Both of these fail validation, so they are sent without waiting for a window.
            return (await SendAsync(session => new ItemChangeRequest { Session = session, Entry = string.Empty, Change = "move_to_recycle_bin", Reason = "retired", Exposure = [] }),
                await SendAsync(session => new SaveRequest { Session = session, Item = "Old", Field = "password", Reason = string.Empty, ClientLabel = "tester" }));
        });

        // An empty entry is refused with this message.
        Assert.Equal("the request's entry is an item's name or path, at most 1024 characters", Assert.IsType<ItemChangeReply>(change).Reason);
        // An empty reason is refused too.
        Assert.StartsWith("the request's reason is a reason the person can read", Assert.IsType<SaveReply>(unreasoned).Reason);
        var log = File.ReadAllText(QualeliaHome.AuditPath(_session.Home, _session.Identity!));
        // Each of the three refusals, by person or by validation, leaves a line with its tool
        // name.
        Assert.All(new[] { "request_save", "terminal_edit", "request_item_change" }, tool => Assert.Contains($"\"tool\":\"{tool}\"", log));
    }

    [Fact]
    public async Task A_lock_request_locks_the_vault()
    {
        var reply = await Headless.RunAsync(async () =>
        {
            var reply = await SendAsync(session => new LockRequest { Session = session });
            // The lock is posted to the UI thread, so this waits up to five seconds for the
            // session to drop its vault.
            for (var i = 0; i < 100 && _session.Unlocked is not null; i++)
                await Task.Delay(50);
            return reply;
        });

        Assert.True(Assert.IsType<LockReply>(reply).Locked);
        Assert.Null(_session.Unlocked);
    }

    /// <summary>Sends <paramref name="request"/> once the rules block passwords for every agent.</summary>
    private Task<object?> SendBlockedAsync(Func<string, object> request) => Headless.RunAsync(async () =>
    {
        // Waits for the host to serve before changing its rules.
        for (var i = 0; i < 100 && _host.Serving is null; i++)
            await Task.Delay(50);
        // Blocks the password category for every agent, so the request below needs no window.
        Assert.True(_host.ChangeRules("every agent", rules => rules.With(FieldCategory.Password, CategoryRule.Block)).Changed);
        return await SendAsync(request);
    });

    [Fact]
    public async Task A_password_the_rules_block_is_refused_with_no_prompt()
    {
        var reply = await SendBlockedAsync(session => new CredentialRequest("Work/GitHub", "password", "deploy") { Session = session, ClientLabel = "tester" });

        var credential = Assert.IsType<CredentialReply>(reply);
        // Denied by the Blocked method, with no value sent.
        Assert.Equal((AuditDecision.Denied, AuditMethod.Blocked, null), (credential.Decision, credential.Method, credential.Value));
    }

    [Fact]
    public async Task A_set_naming_a_password_the_rules_block_is_refused_with_no_prompt_and_logged()
    {
        var set = Assert.IsType<SetReply>(await SendBlockedAsync(session => new SetRequest
        {
            Session = session, Items = [new("Work/GitHub", "password"), new("Old", "password")], Reason = "sign in", Exposure = [], ClientLabel = "tester",
        }));

        // The whole set is refused and recorded, and no field is given.
        Assert.Equal((AuditDecision.Denied, AuditMethod.Blocked, true, 0), (set.Decision, set.Method, set.Recorded, set.Fields.Count));
    }

    /// <summary>qualelia (pid 30) started by an interactive bash (pid 20, on a terminal).</summary>
    private sealed class BashStartedQualelia : IProcessTree
    {
        /// <summary>
        /// Any pid other than 30 and 20 yields null.
        /// </summary>
        public ProcessFacts Of(int pid) => pid switch
        {
            30 => new ProcessFacts(30, 20, "/usr/bin/qualelia", 300, 1),
            20 => new ProcessFacts(20, 1, "/bin/bash", 200, 1),
            _ => null!,
        };
    }

    [Fact]
    public async Task A_shell_load_is_allowed_in_the_shell_window_and_the_terminal_keeps_it()
    {
        var (window, first, again, alive) = await Headless.RunAsync(async () =>
        {
            // Waits up to five seconds for the host's answering side to exist.
            for (var i = 0; i < 100 && _host.Answering is null; i++)
                await Task.Delay(50);
            // Sets the caller lineage the host will see, starting from pid 30 in the fake process
            // tree.
            PipeCaller.Lineage = PeerLineage.Of(30, new BashStartedQualelia(), static _ => false);
            // Names pid 20, the fake tree's shell, as the terminal's shell and uses the live
            // session's id.
            var request = new ShellLoadRequest("web", "dev", _dir, ShellKind.Bash, 20) { Session = _session.Lifetime!.Id, FileLines = [] };
            // Started without awaiting so the shell window it asks for can be answered.
            var loading = _host.Answering!.LoadShellAsync(request, "terminal", CancellationToken.None).AsTask();
            var shown = await AnswerAsync(_channel, Allow);
            var first = await loading;
            // No AnswerAsync runs for this second load, so it finishes only if no window is asked
            // for; the assertions then check its reason.
            var again = await _host.Answering!.LoadShellAsync(request, "terminal", CancellationToken.None);
            var alive = await _host.Answering!.IsShellGrantAliveAsync(request, "terminal", CancellationToken.None);
            return (shown, first, again, alive);
        });

        Assert.Equal("ShellApprovalWindow", window);
        Assert.Equal(EnvOutcome.Resolved, first.Set.Outcome);
        Assert.Equal(2, first.Set.Variables.Count);
        Assert.Equal((EnvOutcome.Resolved, "shown to this terminal before"), (again.Set.Outcome, again.Reason));
        Assert.True(alive.Alive);
    }
}
