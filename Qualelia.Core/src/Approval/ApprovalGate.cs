/*
 * Every public ask wraps its prompt in an Asked record and a reply-shaping delegate, then hands
 * both to AskThroughAsync. That method checks cooldowns, waits for the asker's turn in
 * PromptTurns, and checks cooldowns again. It then publishes the open ask for the Waiting
 * properties and runs AskOnceAsync. AskOnceAsync races the channel call against a TimeProvider
 * delay and folds the outcome into one ApprovalAnswer. Refusals, and on some asks unanswered
 * prompts, write a Deadline per key into a shared dictionary. Wrappers needing more than an answer
 * capture it inside the delegate and downgrade approvals that lack it to Denied.
 */
using System.Collections.Concurrent;

namespace Qualelia.Core.Approval;

/// <summary>What a request from a terminal puts to the person, while it does and after it finishes.</summary>
/// <remarks>
/// A terminal asks Qualelia for something and waits. Some of those asks are put to the person, one
/// turn at a time for each asker, and each gets a window after which it counts as unanswered.
///
/// Once the person has refused something it stays refused for a while: the next ask under the same
/// key is refused at once rather than put to them again.
/// </remarks>
public sealed class ApprovalGate : IDisposable
{
    /// <summary>
    /// The cooldown key under which a refused or unanswered request from a terminal to change the
    /// vault is remembered; <see cref="CoolingDown"/> reports how long it still stands.
    /// </summary>
    internal const string AskedForMore = "access";

    private readonly System.TimeProvider _clock;
    private readonly PromptTurns _turns;
    /// <summary>
    /// Shared by every ask on this gate and compared ordinally, so keys that differ only in case
    /// are separate. A lapsed entry stays until InCooldown looks it up and removes it, or
    /// ClearCooldowns picks it.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, Deadline> _cooldowns = new System.Collections.Concurrent.ConcurrentDictionary<string, Deadline>(System.StringComparer.Ordinal);
    // The open ask, which the waiting properties read while it lasts.
    private volatile ApprovalGate.Asking? _asking;
    /// <summary>
    /// Read only at the start of AskThroughAsync, so an ask already past that check runs to its end
    /// after Dispose.
    /// </summary>
    private bool _disposed;
    private readonly IApprovalChannel _channel;

        public ApprovalGate(IApprovalChannel channel, System.TimeProvider clock, ApprovalLimits limits, PromptTurns? turns = null)
    {
        System.ArgumentNullException.ThrowIfNull(channel);
        System.ArgumentNullException.ThrowIfNull(clock);
        System.ArgumentNullException.ThrowIfNull(limits);
        _channel = channel;
        _clock = clock;
        Limits = limits;
        // When no PromptTurns is passed, the gate builds its own, so turns are shared between
        // gates only if the same instance is handed to each.
        _turns = turns ?? new PromptTurns(ApprovalLimits.MaximumWaiting);
    }

    /// <summary>The window and cooldown lengths the gate works with.</summary>
    public ApprovalLimits Limits { get; }

        /// <summary>
        /// The cooldown key one field of one item is given, shared by the ask to change it and the
        /// ask to read it so an answer to either settles about the other.
        /// </summary>
        internal static string FieldKey(string handle, string field) => handle + "|" + field;

    /// <summary>What the person is being asked about right now, if anything, and how much of the window is left.</summary>
    public WaitingRequest? Waiting => _asking is { Listed.Prompt: { } prompt } asking ? new WaitingRequest(prompt, asking.Window.Remaining(_clock)) : null;

    /// <summary>What the person is being asked to let run right now, if anything, and how much of the window is left.</summary>
    public WaitingRun? WaitingRun => _asking is { Listed.Run: { } run } asking ? new WaitingRun(run, asking.Window.Remaining(_clock)) : null;

    /// <summary>What the person is being asked to release environment entries into right now, if anything, and how much of the window is left.</summary>
    public WaitingEnv? WaitingEnv => _asking is { Listed.Env: { } env } asking ? new WaitingEnv(env, asking.Window.Remaining(_clock)) : null;

    /// <summary>What the person is being asked about a terminal revising an item's stored text in place right now, if anything, and how much of the window is left.</summary>
    public WaitingEdit? WaitingEdit => _asking is { Listed.Edit: { } edit } asking ? new WaitingEdit(edit, asking.Window.Remaining(_clock)) : null;

    /// <summary>What the person is being asked about an agent creating or revising an item right now, if anything, and how much of the window is left.</summary>
    public WaitingSet? WaitingSet => _asking is { Listed.Set: { } set } asking ? new WaitingSet(set, asking.Window.Remaining(_clock)) : null;

    /// <summary>What the person is being asked to accept a create or revise held back for their approval.</summary>
    public WaitingSave? WaitingSave => _asking is { Listed.Save: { } save } asking ? new WaitingSave(save, asking.Window.Remaining(_clock)) : null;

    /// <summary>What the person is being asked about changing an item right now, if anything, and how much of the window is left.</summary>
    public WaitingChange? WaitingChange => _asking is { Listed.Change: { } change } asking ? new WaitingChange(change, asking.Window.Remaining(_clock)) : null;

        internal string CoolingDown(string otherwise)
    {
        // Rounds the remaining cooldown up to whole seconds: 2.3 seconds left gives 3. Math.Max
        // turns a zero or negative remainder into 1, so the message never tells the terminal to
        // wait zero seconds.
        var wait = (int)System.Math.Ceiling(CooldownLeft(AskedForMore).TotalSeconds);
        return "a request from a terminal to change the vault was refused or went unanswered a moment ago, so this one was not put to the person; try again in " + ApprovalLimits.Describe(System.Math.Max(wait, 1)) + ", or " + otherwise;
    }

        /// <summary>
        /// The key the turns count one caller's asks under: a named agent's own name, otherwise the
        /// connection it came in on.
        /// </summary>
        public static string Asker(string label, string connectionId) => Qualelia.Core.Agents.AgentNames.IsNamed(label) ? "agent\0" + label : "connection\0" + connectionId;

        /// <summary>
        /// Puts one prompt to the person and reports whether she allowed it. Cooldown is keyed
        /// by the request so the same request cannot re-prompt for
        /// <see cref="ApprovalLimits.DenialCooldown"/> after a denial, while a different one is still asked.
        /// </summary>
        /// <param name="cooldownKey">The request. Two asks for the same secret share a key, so refusing one stops an agent asking again by another name.</param>
        /// <param name="prompt">What to ask about; <see cref="ApprovalPrompt.OffersAlways"/> gives the dialog its <c>Always allow</c> button.</param>
        /// <param name="cancellationToken">Aborts the ask; does not leave a cooldown.</param>
        /// <param name="asker">One asker's asks wait their turn; another asker's ask does not queue behind them.</param>
    public System.Threading.Tasks.ValueTask<ApprovalAnswer> AskAsync(string cooldownKey, ApprovalPrompt prompt, System.Threading.CancellationToken cancellationToken, string? asker = null)
    {
        System.ArgumentNullException.ThrowIfNull(cooldownKey);
        System.ArgumentNullException.ThrowIfNull(prompt);
        // This overload and AskPickingAsync are the only ones that pass the prompt's OffersAlways
        // through. Every other overload leaves always false, so an AlwaysAllowed reply there
        // becomes Denied and cools its keys.
        return AskThroughAsync([cooldownKey], new Asked(prompt, null, null, null, null, null, null), ask: token => _channel.AskAsync(prompt, token), cancellationToken: cancellationToken, always: prompt.OffersAlways, asker: asker);
    }

        /// <summary>Puts a trigger-confirm prompt to the person and lets her tick which items the key should run against.</summary>
    public async System.Threading.Tasks.ValueTask<ItemPick> AskPickingAsync(string cooldownKey, ApprovalPrompt prompt, System.Threading.CancellationToken cancellationToken, string? asker = null)
    {
        System.ArgumentNullException.ThrowIfNull(cooldownKey);
        System.ArgumentNullException.ThrowIfNull(prompt);
        // Written from inside the delegate, which has finished by the time AskThroughAsync
        // returns, so it holds the reply's pick when read below. It stays null if the channel
        // never replied.
        var picked = (int?)null;
        var answer = await AskThroughAsync([cooldownKey], new Asked(prompt, null, null, null, null, null, null), ask: async token =>
        {
            var reply = await _channel.AskToPickAsync(prompt, token).ConfigureAwait(false);
            // Keeps the index only if it points into prompt.Candidates. With three candidates, 0
            // to 2 survive, while 3 or -1 become null.
            picked = reply.Picked is { } index && index >= 0 && index < prompt.Candidates.Count ? index : null;
            // An approval without a usable pick is turned into Denied inside the delegate.
            // AskThroughAsync therefore sees a refusal and puts the key under cooldown, just as if
            // the person had refused.
            return reply.Answer is ApprovalAnswer.ApprovedOnce or ApprovalAnswer.AlwaysAllowed && picked is null ? ApprovalAnswer.Denied : reply.Answer;
        }, cancellationToken: cancellationToken, always: prompt.OffersAlways, asker: asker).ConfigureAwait(false);

        // The pick is reported only alongside an approval. A refusal, a timeout, a late approval
        // turned TimedOut, or a cancellation returns null, even if an item was ticked.
        return new ItemPick(answer, answer is ApprovalAnswer.ApprovedOnce or ApprovalAnswer.AlwaysAllowed ? picked : null);
    }

        /// <summary>Puts an agent's native save prompt to the person along with the value the terminal typed.</summary>
    public async System.Threading.Tasks.ValueTask<SaveAnswer> AskSavingAsync(string cooldownKey, SavePrompt prompt, System.Threading.CancellationToken cancellationToken, string? asker = null)
    {
        System.ArgumentNullException.ThrowIfNull(cooldownKey);
        System.ArgumentNullException.ThrowIfNull(prompt);
        string? value = null;
        // No always flag is passed, so an AlwaysAllowed reply becomes Denied and cools the key.
        // Only ApprovedOnce can carry a value out.
        var answer = await AskThroughAsync([cooldownKey], new Asked(null, null, null, null, null, prompt, null), ask: async token =>
        {
            var reply = await _channel.AskToSaveAsync(prompt, token).ConfigureAwait(false);
            // Captured whatever the answer is, but handed back below only when the final answer is
            // ApprovedOnce.
            value = reply.Value;

            // Approving the dialog is approving the text in it. An approval with nothing behind it
            // would let the next create through without anything being shown.
            return reply.Answer == ApprovalAnswer.ApprovedOnce && string.IsNullOrEmpty(value) ? ApprovalAnswer.Denied : reply.Answer;
        }, cancellationToken: cancellationToken, asker: asker).ConfigureAwait(false);

        return new SaveAnswer(answer, answer == ApprovalAnswer.ApprovedOnce ? value : null);
    }

        /// <summary>Puts an ask to change an item to the person.</summary>
        public System.Threading.Tasks.ValueTask<ApprovalAnswer> AskAsync(string cooldownKey, ItemChangePrompt prompt, System.Threading.CancellationToken cancellationToken, string? asker = null)
    {
        System.ArgumentNullException.ThrowIfNull(cooldownKey);
        System.ArgumentNullException.ThrowIfNull(prompt);
        // No coolUnanswered here, so a timed-out change leaves no cooldown, and the same change
        // can be put to the person again straight away.
        return AskThroughAsync([cooldownKey], new Asked(null, null, null, null, null, null, prompt), ask: token => _channel.AskAsync(prompt, token), cancellationToken: cancellationToken, asker: asker);
    }

        /// <summary>Puts an agent asking to create or revise an item to the person. One decision settles every key.</summary>
        public System.Threading.Tasks.ValueTask<ApprovalAnswer> AskAsync(System.Collections.Generic.IReadOnlyList<string> cooldownKeys, SetPrompt prompt, System.Threading.CancellationToken cancellationToken, string? asker = null)
    {
        System.ArgumentNullException.ThrowIfNull(cooldownKeys);
        System.ArgumentNullException.ThrowIfNull(prompt);
        // Every key is checked before and after the turn, and a refusal cools each of them. With
        // keys A and B, refusing this set also stops a later ask that lists only B.
        return AskThroughAsync(cooldownKeys, new Asked(null, null, null, null, prompt, null, null), ask: token => _channel.AskAsync(prompt, token), cancellationToken: cancellationToken, asker: asker);
    }

        /// <summary>
        /// Puts one ask to release a scope's <c>[env]</c> entries into an agent's process to the
        /// person. A refusal puts the key under cooldown like any other refusal.
        /// </summary>
    public System.Threading.Tasks.ValueTask<ApprovalAnswer> AskAsync(string cooldownKey, EnvReleasePrompt prompt, System.Threading.CancellationToken cancellationToken)
    {
        System.ArgumentNullException.ThrowIfNull(cooldownKey);
        System.ArgumentNullException.ThrowIfNull(prompt);
        // No asker is given, so TakeAsync receives null for it. A timeout here does not cool the
        // key; only a refusal does.
        return AskThroughAsync([cooldownKey], new Asked(null, null, prompt, null, null, null, null), ask: token => _channel.AskAsync(prompt, token), cancellationToken: cancellationToken);
    }

        /// <summary>
        /// One ask to lift a scope's tty block for a tool that puts a prompt on the screen and reads
        /// the answer back. An ask left unanswered is put under cooldown the way a refusal is.
        /// </summary>
    public System.Threading.Tasks.ValueTask<ApprovalAnswer> AskAsync(string cooldownKey, ShellLoadPrompt prompt, System.Threading.CancellationToken cancellationToken)
    {
        System.ArgumentNullException.ThrowIfNull(cooldownKey);
        System.ArgumentNullException.ThrowIfNull(prompt);
        // The Asked passed here holds nothing, so every Waiting property reads null while this
        // prompt is up. coolUnanswered makes a timeout, or a withdrawal not by its owner, cool the
        // key as a refusal would.
        return AskThroughAsync([cooldownKey], new Asked(null, null, null, null, null, null, null), ask: token => _channel.AskAsync(prompt, token), cancellationToken: cancellationToken, coolUnanswered: true);
    }

        /// <summary>Puts an ask to let something run to the person. One decision settles every key.</summary>
        public System.Threading.Tasks.ValueTask<ApprovalAnswer> AskAsync(System.Collections.Generic.IReadOnlyList<string> cooldownKeys, RunPrompt prompt, System.Threading.CancellationToken cancellationToken, string? asker = null)
    {
        System.ArgumentNullException.ThrowIfNull(cooldownKeys);
        System.ArgumentNullException.ThrowIfNull(prompt);
        // Any key still under cooldown returns Cooldown without prompting, and one refusal cools
        // every key in the list.
        return AskThroughAsync(cooldownKeys, new Asked(null, prompt, null, null, null, null, null), ask: token => _channel.AskAsync(prompt, token), cancellationToken: cancellationToken, asker: asker);
    }

        /// <summary>Puts one terminal edit to the person: one decision settles every key.</summary>
    public System.Threading.Tasks.ValueTask<ApprovalAnswer> AskAsync(System.Collections.Generic.IReadOnlyList<string> cooldownKeys, TerminalEditPrompt prompt, System.Threading.CancellationToken cancellationToken)
    {
        System.ArgumentNullException.ThrowIfNull(cooldownKeys);
        System.ArgumentNullException.ThrowIfNull(prompt);
        // Unlike the set and run asks, this one passes coolUnanswered, so a timed-out edit is also
        // held back for DenialCooldown.
        return AskThroughAsync(cooldownKeys, new Asked(null, null, null, prompt, null, null, null), ask: token => _channel.AskAsync(prompt, token), cancellationToken: cancellationToken, coolUnanswered: true);
    }

        /// <summary>
        /// Puts a new agent's identification to the person and leaves the name she chose in it on
        /// approval. An approval whose name the prompt finds a problem with is refused
        /// rather than taken.
        /// </summary>
    public async System.Threading.Tasks.ValueTask<PairingAnswer> AskAsync(PairingPrompt prompt, System.Threading.CancellationToken cancellationToken)
    {
        System.ArgumentNullException.ThrowIfNull(prompt);
        string? name = null;
        // With an empty key list, both cooldown checks pass and nothing is ever cooled, so a
        // refused pairing can be asked again at once. A turn is still taken, under a null asker.
        var answer = await AskThroughAsync(System.Array.Empty<string>(), new Asked(null, null, null, null, null, null, null), ask: async token =>
        {
            var reply = await _channel.AskAsync(prompt, token).ConfigureAwait(false);
            name = reply.Name;
            return reply.Answer;
        }, cancellationToken: cancellationToken).ConfigureAwait(false);

        // Only an ApprovedOnce that survived the window and carries a name NameProblem accepts
        // yields that name. An approval with a missing or rejected name becomes Denied. TimedOut,
        // Cancelled and other answers pass through unchanged.
        return answer == ApprovalAnswer.ApprovedOnce && name is not null && prompt.NameProblem(name) is null
            ? new PairingAnswer(answer, name)
            : new PairingAnswer(answer == ApprovalAnswer.ApprovedOnce ? ApprovalAnswer.Denied : answer, null);
    }

        /// <summary>
        /// Puts one ask to the person and walks the result back into the request that caused it.
        /// </summary>
        /// <remarks>
        /// The one place where cooldowns are checked and set and where an asker takes its turn.
        /// </remarks>
        /// <param name="cooldownKeys">The keys under which a refusal or a request left unanswered is remembered against the request.</param>
        /// <param name="listed">What the person is being asked about, to put up while she decides.</param>
        /// <param name="ask">Puts the request to the person.</param>
        /// <param name="cancellationToken">Aborts the wait for the answer; does not leave a cooldown.</param>
        /// <param name="coolUnanswered">
        /// Whether an ask that timed out, or that was cancelled other than by its owner, is put
        /// under cooldown the way a refusal is.
        /// </param>
    private async System.Threading.Tasks.ValueTask<ApprovalAnswer> AskThroughAsync(System.Collections.Generic.IReadOnlyList<string> cooldownKeys, Asked listed, System.Func<System.Threading.CancellationToken, System.Threading.Tasks.ValueTask<ApprovalAnswer>> ask, System.Threading.CancellationToken cancellationToken, bool coolUnanswered = false, bool always = false, string? asker = null)
    {
        // Disposal is checked before cancellation, so a disposed gate throws even when the token
        // is already cancelled.
        System.ObjectDisposedException.ThrowIf(_disposed, this);
        // An already-cancelled caller gets Cancelled without touching cooldowns or turns.
        if (cancellationToken.IsCancellationRequested)
        {
            return ApprovalAnswer.Cancelled;
        }

        // Refused moments ago: a terminal that asks again hears the same refusal rather than
        // prompting the person with a request she has just refused.
        if (cooldownKeys.Any(InCooldown))
        {
            // Checked before taking a turn, so a request under cooldown never waits in line. Any
            // stops at the first key in force, and InCooldown removes any lapsed entries it
            // reaches on the way.
            return ApprovalAnswer.Cooldown;
        }

        // TakeAsync has its own try, outside the one whose finally releases the turn. When it
        // returns false or is cancelled, no turn was taken, so Release must not run.
        try
        {
            if (!await _turns.TakeAsync(asker, cancellationToken).ConfigureAwait(false))
            {
                // This asker already has as many asks waiting as it may.
                return ApprovalAnswer.Busy;
            }
        }
        catch (System.OperationCanceledException)
        {
            // A cancellation during the wait for a turn ends here, with no cooldown set and no
            // turn held.
            return ApprovalAnswer.Cancelled;
        }

        // From here on a turn is held, so every exit, including the early Cooldown return and any
        // exception, passes through the finally that releases it.
        try
        {
            // An ask that waited its turn may have been settled by the answer to the one before it.
            if (cooldownKeys.Any(InCooldown))
            {
                // Needed because the first check ran before the wait. If the ask ahead was refused
                // under a shared key, this one returns Cooldown without being shown.
                return ApprovalAnswer.Cooldown;
            }

            // The window starts only now, after the turn is taken, so time spent queued does not
            // use up the person's time to answer.
            var window = Deadline.Starting(_clock, Limits.Window);
            // Published before the prompt goes up so the Waiting properties can report it. The
            // field is volatile, so other threads reading it see the new ask.
            _asking = new Asking(listed, window);

            // AskOnceAsync folds channel failures and cancellations into answers rather than
            // passing exceptions up.
            var answer = await AskOnceAsync(ask, window, cancellationToken).ConfigureAwait(false);

            // "Always allow" only counts on an ask that offers it; anywhere else it is taken as a refusal.
            if (!always && answer == ApprovalAnswer.AlwaysAllowed)
            {
                // The downgrade runs before the cooldown step below, so an unoffered Always reply
                // also cools every key.
                answer = ApprovalAnswer.Denied;
            }

            // Denied always cools. TimedOut cools, and so does Cancelled when Withdrawals.ByOwner
            // is false, but only when coolUnanswered is set. Failed never cools.
            if (answer == ApprovalAnswer.Denied || (coolUnanswered && (answer == ApprovalAnswer.TimedOut || (answer == ApprovalAnswer.Cancelled && !Withdrawals.ByOwner))))
            {
                // Each key gets a fresh Deadline from now, overwriting any earlier one.
                foreach (var key in cooldownKeys)
                {
                    CoolDown(key);
                }
            }

            return answer;
        }
        finally
        {
            // Cleared before Release. In the other order, the next ask could publish its own entry
            // and have it wiped here, leaving the Waiting properties blank while its prompt is up.
            _asking = null;
            _turns.Release();
        }
    }

        /// <remarks>
        /// Runs the ask against the window: whichever ends first decides, and the other is then
        /// withdrawn so a prompt still up goes down.
        /// </remarks>
    private async System.Threading.Tasks.ValueTask<ApprovalAnswer> AskOnceAsync(System.Func<System.Threading.CancellationToken, System.Threading.Tasks.ValueTask<ApprovalAnswer>> ask, Deadline deadline, System.Threading.CancellationToken cancellationToken)
    {
        System.Threading.Tasks.Task<ApprovalAnswer>? asking = default;
        // One source withdraws both the prompt and the expiry delay. Because it is linked, the
        // caller's token cancels both as well.
        using var withdraw = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The delay runs on the injected TimeProvider, so the window follows that clock rather
        // than wall time.
        var expiry = System.Threading.Tasks.Task.Delay(Limits.Window, _clock, withdraw.Token);
        try
        {
            // ask may throw before it returns a task. The catches below handle that case and
            // withdraw the delay that has already started.
            asking = ask(withdraw.Token).AsTask();
        }
        catch (System.OperationCanceledException)
        {
            await withdraw.CancelAsync().ConfigureAwait(false);
            return ApprovalAnswer.Cancelled;
        }
        catch (System.Exception)
        {
            await withdraw.CancelAsync().ConfigureAwait(false);
            return ApprovalAnswer.Failed;
        }

        // WhenAny finishes with the first task to complete, including one that faulted or was
        // cancelled, so a prompt that throws at once still wins the race.
        var first = await System.Threading.Tasks.Task.WhenAny(asking, expiry).ConfigureAwait(false);

        // Cancelling the loser only stops it waiting.
        await withdraw.CancelAsync().ConfigureAwait(false);
        // The prompt task is always awaited, even when it lost, so it is never left running
        // unobserved. If it ends by cancellation without the caller's token set, SettleAsync
        // reports TimedOut.
        var answer = await SettleAsync(asking, cancellationToken).ConfigureAwait(false);
        // Checked before the race result. A caller cancellation also ends the delay, so expiry may
        // be what WhenAny returned, and the caller would otherwise hear TimedOut.
        if (cancellationToken.IsCancellationRequested)
        {
            return ApprovalAnswer.Cancelled;
        }

        // An answer that lands after the window closed is no answer at all.
        if (!ReferenceEquals(first, asking))
        {
            // Even an approval that arrived after the delay fired is discarded.
            return ApprovalAnswer.TimedOut;
        }

        // Covers the near tie where the prompt won the race but the clock already shows the
        // deadline past. An approval then becomes TimedOut, while a refusal or failure is kept as
        // given.
        return answer is ApprovalAnswer.ApprovedOnce or ApprovalAnswer.AlwaysAllowed && deadline.HasExpired(_clock) ? ApprovalAnswer.TimedOut : answer;
    }

        /// <remarks>
        /// Turns what the ask ended as into the answer: cancelled by the caller counts as cancelled,
        /// cancelled otherwise as timed out, and any failure as failed.
        /// </remarks>
    private static async System.Threading.Tasks.ValueTask<ApprovalAnswer> SettleAsync(System.Threading.Tasks.Task<ApprovalAnswer> asking, System.Threading.CancellationToken cancellationToken)
    {
        try
        {
            return await asking.ConfigureAwait(false);
        }
        catch (System.OperationCanceledException)
        {
            return cancellationToken.IsCancellationRequested ? ApprovalAnswer.Cancelled : ApprovalAnswer.TimedOut;
        }
        catch (System.Exception)
        {
            // Any other exception from the channel ends as Failed, which never puts a key under
            // cooldown.
            return ApprovalAnswer.Failed;
        }
    }

    /// <summary>Whether a request is standing under cooldown. A lapsed cooldown counts as nothing.</summary>
    public bool IsInCooldown(string cooldownKey)
    {
        System.ArgumentNullException.ThrowIfNull(cooldownKey);
        // Goes through InCooldown, so a check on a lapsed key also removes its entry.
        return InCooldown(cooldownKey);
    }

    /// <summary>
    /// The indexer overwrites, so a second refusal restarts the full DenialCooldown from now rather
    /// than adding to what was left.
    /// </summary>
    internal void CoolDown(string cooldownKey)
        => _cooldowns[cooldownKey] = Deadline.Starting(_clock, Limits.DenialCooldown);

        /// <summary>
        /// Removes the standing cooldowns whose keys <paramref name="answered"/> picks, so a request
        /// refused once can be asked again at once rather than when the cooldown runs out.
        /// </summary>
    internal void ClearCooldowns(System.Func<string, bool> answered)
    {
        // Keys returns a snapshot, so removing entries during the loop does not disturb it. A
        // cooldown set after the snapshot is not cleared.
        foreach (var key in _cooldowns.Keys.Where(answered))
        {
            _cooldowns.TryRemove(key, out _);
        }
    }

    /// <summary>How long a standing cooldown has left, or none when the request can be made. Snapshot; use <see cref="IsInCooldown"/> to decide.</summary>
    public System.TimeSpan CooldownLeft(string cooldownKey)
    {
        System.ArgumentNullException.ThrowIfNull(cooldownKey);
        // Unlike InCooldown, this only reads and leaves a lapsed entry in place. A key with no
        // entry reports zero.
        return _cooldowns.TryGetValue(cooldownKey, out var deadline) ? deadline.Standing(_clock) : System.TimeSpan.Zero;
    }

    private bool InCooldown(string cooldownKey)
    {
        if (!_cooldowns.TryGetValue(cooldownKey, out var deadline))
        {
            return false;
        }

        // StillInForce decides. A lapsed entry is removed just below, so the dictionary shrinks
        // only as keys are looked up.
        if (deadline.StillInForce(_clock))
        {
            return true;
        }

        _cooldowns.TryRemove(cooldownKey, out _);
        return false;
    }

    /// <summary>Marks the gate disposed; asks made afterwards throw <see cref="System.ObjectDisposedException"/>.</summary>
    public void Dispose()
    {
        // Repeat calls do nothing. Nothing else is released, and asks already running are not
        // stopped.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
    }

    /// <summary>One ask the windows are being put up for.</summary>
    /// <param name="Listed">What the person is asked about, carried while she decides.</param>
    /// <param name="Window">The deadline the ask gives itself, which expires whatever the prompt window says.</param>
    private sealed record Asking(Asked Listed, Deadline Window);

    /// <summary>What an ask puts up for the person, with at most one thing to show.</summary>
    private readonly record struct Asked(
        ApprovalPrompt? Prompt,
        RunPrompt? Run,
        EnvReleasePrompt? Env,
        TerminalEditPrompt? Edit,
        SetPrompt? Set = null,
        SavePrompt? Save = null,
        ItemChangePrompt? Change = null);
}
