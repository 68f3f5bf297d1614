/*
 * The approver pipe end to end: a credential request sent over a real Unix socket (a named pipe)
 * through the Core's ApproverClient reaches ApproverHandler behind ApproverListener, is put to a
 * scripted approval channel, and comes back granted or denied; a holder that hangs up, as a locked
 * vault's pipe does, is no reply, and keeps hanging up after a lock that came while a request
 * waited; and the audit log is owner-only, and its hash chain verifies until a line is changed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Qualelia.App.Session;
using Qualelia.Core;
using Qualelia.Core.Agents;
using Qualelia.Core.Approval;
using Qualelia.Core.Audit;
using Qualelia.Core.Ipc;
using Qualelia.Core.Ownership;

namespace Qualelia.Tests;

/// <summary>
/// These tests wire the listener, handler and gate directly around a fixed one-item source, without
/// an unlocked vault.
/// </summary>
public sealed class ApproverPipeTests
{
    /// <summary>One item, "Work/GitHub", whose password is "s3cret".</summary>
    private sealed class OneItem : ICredentialSource
    {
        /// <summary>
        /// Its fixed Uuid is what ItemId returns.
        /// </summary>
        private static readonly EntryName GitHub = new("Work", "GitHub") { Uuid = "0123456789abcdef0123456789abcdef" };

        public bool TryResolve(string entryArgument, [NotNullWhen(true)] out EntryName? name, out CredentialFailure failure)
        {
            // Both the short and the full name resolve to Work/GitHub, the name the prompt then
            // shows; anything else is NotFound.
            name = entryArgument is "GitHub" or "Work/GitHub" ? GitHub : null;
            failure = name is null ? CredentialFailure.NotFound : CredentialFailure.None;
            return name is not null;
        }

        public bool TryRead(EntryName name, string field, [NotNullWhen(true)] out ReleasedField? value, out CredentialFailure failure, out string unfilled)
        {
            // Only "password" is readable; any other field fails with NoSuchField.
            value = field == "password" ? new ReleasedField(field, "s3cret") : null;
            failure = value is null ? CredentialFailure.NoSuchField : CredentialFailure.None;
            unfilled = string.Empty;
            return value is not null;
        }

        public bool RequiresLiveApproval(EntryName name) => false;

        public IReadOnlyList<string> Tags(EntryName name) => [];

        public string? ItemId(EntryName name) => name.Uuid;
    }

    private static async Task<CredentialReply?> AskAsync(ApprovalAnswer answer, ScriptedChannel channel, string? pipe = null, Action<ApproverListener>? meanwhile = null)
    {
        // A caller passes a pipe name when it must take the same name over later, as the lock test
        // does.
        pipe ??= "qualelia-test-" + Guid.NewGuid().ToString("N")[..12];
        // The gate puts prompts to the scripted channel with system time and the default limits;
        // the handler reads from OneItem, with a lister that is given null.
        using var gate = new ApprovalGate(channel, TimeProvider.System, ApprovalLimits.Default);
        var handler = new ApproverHandler(new OneItem(), new VaultEntryNameLister(() => null), gate, IAgentRules.Defaults, null);
        using var listener = new ApproverListener(pipe, handler);
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        var serving = listener.RunAsync(stop.Token);

        await using var client = await ApproverClient.TryConnectAsync(pipe, TimeSpan.FromSeconds(5), stop.Token);
        Assert.NotNull(client);
        var attached = await client.AttachAsync(new AttachRequest(string.Empty) { Client = new AttachClient("test", "1", "tester") }, stop.Token);
        Assert.True(attached?.Attached);
        // The request is started but not awaited, so the meanwhile action can run while it waits
        // on its prompt.
        var asking = client.RequestAsync(new CredentialRequest("GitHub", "password", "deploy the site")
        {
            Session = attached!.Session!, ClientName = "test", ClientLabel = "tester",
        }, stop.Token);
        meanwhile?.Invoke(listener);
        var reply = await asking;

        // The listener is cancelled and awaited only after the reply arrives, so it has stopped
        // before AskAsync returns.
        await stop.CancelAsync();
        await serving;
        return reply;
    }

    [Fact]
    public async Task A_request_over_the_socket_is_put_to_the_person_and_answered()
    {
        var allowing = new ScriptedChannel(ApprovalAnswer.ApprovedOnce);
        var granted = await AskAsync(ApprovalAnswer.ApprovedOnce, allowing);
        Assert.Equal(AuditDecision.Granted, granted?.Decision);
        Assert.Equal("s3cret", granted?.Value);
        // The prompt shows the resolved full name, not the "GitHub" argument.
        Assert.Equal("Work/GitHub", Assert.Single(allowing.Shown).Entry);

        var denying = new ScriptedChannel(ApprovalAnswer.Denied);
        var denied = await AskAsync(ApprovalAnswer.Denied, denying);
        Assert.Equal(AuditDecision.Denied, denied?.Decision);
        Assert.Null(denied?.Value);
    }

    [Fact]
    public async Task A_holder_that_hangs_up_is_no_reply_rather_than_a_fault()
    {
        var pipe = "qualelia-test-" + Guid.NewGuid().ToString("N")[..12];
        // The locked endpoint counts each knock through the first callback; the second fails the
        // test with any reason it reports.
        using var locked = LockedAppEndpoint.Listen(pipe, () => { }, reason => Assert.Fail(reason));
        await using var client = await ApproverClient.TryConnectAsync(pipe, TimeSpan.FromSeconds(5), CancellationToken.None);

        // The hang-up comes back as a null attach, not as an exception.
        Assert.Null(await client!.AttachAsync(new AttachRequest(string.Empty), CancellationToken.None));
    }

    [Fact]
    public async Task A_lock_while_a_request_waits_keeps_the_locked_endpoint()
    {
        var pipe = "qualelia-test-" + Guid.NewGuid().ToString("N")[..12];
        // The channel's reply is held on this task, so the request stays waiting until the test
        // sets it.
        var prompt = new TaskCompletionSource<ApprovalAnswer>();
        var channel = new ScriptedChannel(ApprovalAnswer.Denied, prompt.Task);
        var knocks = 0;
        LockedAppEndpoint? locked = null;
        // The vault locks while its prompt is up: the listener stops, and the locked endpoint listens before the prompt has gone down.
        await AskAsync(ApprovalAnswer.Denied, channel, pipe, listener =>
        {
            // Waits until the prompt is shown, meaning the request is waiting inside the gate.
            Assert.True(SpinWait.SpinUntil(() => channel.Shown.Count == 1, TimeSpan.FromSeconds(5)));
            listener.Dispose();
            locked = LockedAppEndpoint.Listen(pipe, () => Interlocked.Increment(ref knocks), reason => Assert.Fail(reason));
            // The prompt is released only after the locked endpoint holds the pipe, so the first
            // request's end cannot free the name.
            prompt.SetResult(ApprovalAnswer.Cancelled);
        });
        using (locked)
        {
            await using var next = await ApproverClient.TryConnectAsync(pipe, TimeSpan.FromSeconds(5), CancellationToken.None);
            // A new client still meets the locked endpoint: a null attach, and exactly one knock
            // counted.
            Assert.Null(await next!.AttachAsync(new AttachRequest(string.Empty), CancellationToken.None));
            Assert.Equal(1, knocks);
        }
    }

    [Fact]
    public void The_audit_chain_verifies_and_a_changed_line_breaks_it()
    {
        // A unique .jsonl file in the temp folder, so runs do not share a chain.
        var path = Path.Combine(Path.GetTempPath(), "qualelia-audit-" + Guid.NewGuid().ToString("N") + ".jsonl");
        try
        {
            var log = new AuditLog(path);
            foreach (var reason in new[] { "first", "second", "third" })
            {
                Assert.True(log.TryAppend(new AuditRecord
                {
                    Tool = AuditTools.Credential, Client = AuditClient.Of("test", "1", "tester"),
                    Decision = AuditDecision.Granted, Method = AuditMethod.Prompt, Reason = reason,
                }, out var failure), failure);
            }

            // Intact after three appends, and the file is readable and writable by its owner only.
            Assert.Equal(AuditChainVerdict.Intact, AuditChainVerifier.Verify(path, null, null).Verdict);
            Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(path));

            File.WriteAllText(path, File.ReadAllText(path, Encoding.UTF8).Replace("\"second\"", "\"altered\""), Encoding.UTF8);
            var report = AuditChainVerifier.Verify(path, null, null);
            Assert.Equal(AuditChainVerdict.Broken, report.Verdict);
            Assert.Contains(report.Findings, finding => finding is { Line: 2, Fault: AuditChainFault.Altered });
        }
        finally
        {
            File.Delete(path);
            // The log leaves a ".lock" file beside itself, removed here too.
            File.Delete(path + ".lock");
        }
    }
}

/// <summary>Answers every prompt with one answer (or, given <paramref name="held"/>, once it ends), and remembers what it was shown.</summary>
internal sealed class ScriptedChannel(ApprovalAnswer answer, Task<ApprovalAnswer>? held = null) : IApprovalChannel
{
    /// <summary>
    /// Every prompt is recorded in order, including ones whose answer is still held.
    /// </summary>
    public List<ApprovalPrompt> Shown { get; } = [];

    public ValueTask<ApprovalAnswer> AskAsync(ApprovalPrompt prompt, CancellationToken cancellationToken)
    {
        Shown.Add(prompt);
        // With a held task the reply waits until that task ends, and the fixed answer is not used.
        return held is null ? ValueTask.FromResult(answer) : new ValueTask<ApprovalAnswer>(held);
    }
}
