/*
 * The base of every prompt's view model. It names who asks (the requester line the prompt head
 * shows), owns the Allow once, Always allow and Deny commands and the one answer they give, and
 * counts down the window the approval gate allows. Allow stays disarmed until the window has been
 * in front for a moment, so a click or a Return meant for another window cannot answer it; Deny
 * and Escape always answer. Closing the window unanswered counts as a denial. A subclass says what
 * is asked, when Allow may be pressed, and whether Always allow is offered.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.Core.Approval;

namespace Qualelia.App.ViewModels;

/// <summary>A question put to the person in a prompt window, and the answer it gets.</summary>
internal abstract class PromptViewModel : ObservableObject
{
    /// <summary>How long the window must be in front before Allow answers.</summary>
    internal static readonly TimeSpan ArmDelay = TimeSpan.FromMilliseconds(600);

    private readonly TaskCompletionSource<ApprovalAnswer> _answer = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly DispatcherTimer _ticks;
    private DateTimeOffset _deadline;
    private DateTimeOffset? _inFrontSince;
    private bool _isInFront;

    protected PromptViewModel(RequesterIdentity? requester)
    {
        Requester = requester;
        Agent = requester?.Agent is { Length: > 0 } agent ? agent : "An agent";
        Window = ApprovalLimits.Default.Window;
        _deadline = DateTimeOffset.UtcNow + Window;
        AllowOnceCommand = new RelayCommand(() => Answer(ApprovalAnswer.ApprovedOnce), () => IsArmed && CanAllow && !IsAnswered);
        AlwaysAllowCommand = new RelayCommand(() => Answer(ApprovalAnswer.AlwaysAllowed), () => IsArmed && CanAllow && OffersAlways && !IsAnswered);
        DenyCommand = new RelayCommand(() => Answer(ApprovalAnswer.Denied), () => !IsAnswered);
        _ticks = new DispatcherTimer(TimeSpan.FromMilliseconds(250), DispatcherPriority.Background, (_, _) => Refresh());
        _ticks.Start();
    }

    /// <summary>Who asks, as far as qualelia can tell; null when nothing can be said.</summary>
    internal RequesterIdentity? Requester { get; }

    /// <summary>The name the requester gave itself.</summary>
    internal string Agent { get; }

    /// <summary>The vault the request is about, for the window's title; null when the app holds one vault.</summary>
    internal string? Vault { get; init; }

    /// <summary>How long the person has to answer, from when the window opened.</summary>
    internal TimeSpan Window { get; init; }

    /// <summary>The one answer; it completes when a button, a key or the window's closing gives it.</summary>
    internal Task<ApprovalAnswer> Answered => _answer.Task;

    internal IRelayCommand AllowOnceCommand { get; }

    internal IRelayCommand AlwaysAllowCommand { get; }

    internal IRelayCommand DenyCommand { get; }

    /// <summary>The question, in one sentence.</summary>
    protected abstract string Asks { get; }

    /// <summary>Whether what the prompt holds lets Allow be pressed.</summary>
    protected virtual bool CanAllow => true;

    /// <summary>Whether the prompt offers <c>Always allow</c>.</summary>
    internal virtual bool OffersAlways => false;

    /// <summary>What <c>Always allow</c> does, for its tooltip.</summary>
    internal virtual string AlwaysTip => string.Empty;

    /// <summary>Why <c>Always allow</c> is not offered, or empty.</summary>
    internal virtual string NoAlways => string.Empty;

    /// <summary>Whether Return answers Allow once.</summary>
    internal virtual bool AnswersReturn => true;

    /// <summary>What the verification mark means for this requester.</summary>
    internal virtual string VerificationExplained => Requester?.Explanation ?? "qualelia can't tell which program is asking.";

    /// <summary>The sentence a screen reader announces when the window opens.</summary>
    internal string Announcement => Asks;

    internal bool IsAnswered => _answer.Task.IsCompleted;

    /// <summary>Whether the window has been in front long enough for Allow to answer.</summary>
    internal bool IsArmed => _isInFront && _inFrontSince is { } since && DateTimeOffset.UtcNow - since >= ArmDelay;

    /// <summary>Whether Allow is still waiting for the window to be in front.</summary>
    internal bool IsArming => !IsArmed && !IsAnswered;

    /// <summary>Told by the window whether it is the active one; arming starts over each time it comes in front.</summary>
    internal bool IsInFront
    {
        set
        {
            _isInFront = value;
            _inFrontSince = value ? DateTimeOffset.UtcNow : null;
            Refresh();
        }
    }

    /// <summary>The share of the answering time left, from 1 down to 0.</summary>
    internal double TimeLeft => Window <= TimeSpan.Zero ? 0 : Math.Clamp(Remaining.TotalSeconds / Window.TotalSeconds, 0, 1);

    /// <summary>The whole seconds left to answer.</summary>
    internal int SecondsRemaining => (int)Math.Ceiling(Remaining.TotalSeconds);

    /// <summary>The time left, as "0:42".</summary>
    internal string TimeLeftText => $"{SecondsRemaining / 60}:{SecondsRemaining % 60:00}";

    private TimeSpan Remaining => IsAnswered ? TimeSpan.Zero : _deadline - DateTimeOffset.UtcNow is var left && left > TimeSpan.Zero ? left : TimeSpan.Zero;

    /// <summary>The requester line: the agent, and the program it runs in where qualelia knows it.</summary>
    internal string RequesterText => Agent;

    internal string RequesterSuffix => Requester?.App is { Length: > 0 } app ? " · " + app : string.Empty;

    internal bool IsVerifiedClaim => Requester?.Verified == true;

    internal bool IsUnverifiedClaim => Requester?.Verified != true;

    internal string VerificationTip => VerificationExplained;

    /// <summary>The program asking and what started it, where the lineage was read.</summary>
    internal string? Process => Requester?.Process;

    /// <summary><paramref name="title"/>, with its vault named when there is one.</summary>
    protected string InVault(string title) => Vault is { Length: > 0 } vault ? $"{title} in {vault}" : title;

    /// <summary>Whether <paramref name="command"/> is one that allows.</summary>
    internal bool IsAllow(ICommand? command) => command is not null && (ReferenceEquals(command, AllowOnceCommand) || ReferenceEquals(command, AlwaysAllowCommand));

    /// <summary>Return: Allow once, when the prompt answers Return and Allow may be pressed.</summary>
    internal void Return()
    {
        if (AnswersReturn && AllowOnceCommand.CanExecute(null))
        {
            AllowOnceCommand.Execute(null);
        }
    }

    /// <summary>Escape: Deny.</summary>
    internal void Escape() => Answer(ApprovalAnswer.Denied);

    /// <summary>The window closed; unanswered, that is a denial.</summary>
    internal void Closed()
    {
        _ticks.Stop();
        Answer(ApprovalAnswer.Denied);
    }

    /// <summary>The gate withdrew the question (it timed out or the asker gave up); the window closes without an answer given here.</summary>
    internal void Withdraw() => Answer(ApprovalAnswer.Cancelled);

    /// <summary>Raises every changing property again and re-evaluates the buttons.</summary>
    protected void Refresh()
    {
        OnPropertyChanged(string.Empty);
        AllowOnceCommand.NotifyCanExecuteChanged();
        AlwaysAllowCommand.NotifyCanExecuteChanged();
        DenyCommand.NotifyCanExecuteChanged();
        OnAllowsChanged();
    }

    /// <summary>Called whenever what Allow depends on may have changed.</summary>
    protected virtual void OnAllowsChanged()
    {
    }

    private void Answer(ApprovalAnswer answer)
    {
        if (_answer.TrySetResult(answer))
        {
            _ticks.Stop();
            Refresh();
        }
    }
}
