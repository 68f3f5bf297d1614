/*
 * The approval channel the desktop app gives the approval gate: each question opens its prompt
 * window on the UI thread and waits for the answer the window's view model gives. When the gate
 * withdraws the question (its window ran out, or the asker gave up) the window closes unanswered.
 * While the app is not in front a question also earns a system notice (RequestNotices).
 * A window that fails on its way up is reported and answered as a failure. A pairing answers with
 * the name left in its window, a pick with the row picked, a save with the value typed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using Qualelia.App.Clipboard;
using Qualelia.App.ViewModels;
using Qualelia.App.Views;
using Qualelia.Core.Approval;

namespace Qualelia.App.Session;

/// <summary>Puts each approval question to the person in its prompt window.</summary>
internal sealed class WindowApprovalChannel : IApprovalChannel
{
    private readonly Action<Exception, string>? _unexpected;

    /// <param name="unexpected">Told of a window that failed on its way up, with <see cref="CrashReporting.PromptSite"/>.</param>
    internal WindowApprovalChannel(Action<Exception, string>? unexpected = null)
    {
        _unexpected = unexpected;
    }

    /// <summary>The vault the questions are about, for the windows' titles.</summary>
    internal string? Vault { get; init; }

    /// <summary>Posts the system notice a question earns while the window is not in front.</summary>
    internal Notifications.RequestNotices? Notices { get; init; }

    /// <summary>The prompt window up now, if any.</summary>
    internal PromptWindow? Showing { get; private set; }

    /// <summary>Brings the prompt up now forward; false when none is up.</summary>
    internal bool ShowPrompt()
    {
        if (Showing is not { } window)
        {
            return false;
        }

        window.BringForward();
        return true;
    }

    public ValueTask<ApprovalAnswer> AskAsync(ApprovalPrompt prompt, CancellationToken cancellationToken) =>
        ShowAsync(() => new ApprovalViewModel(prompt) { Vault = Vault }, static model => new ApprovalWindow(model), cancellationToken);

    public ValueTask<ApprovalAnswer> AskAsync(EnvReleasePrompt prompt, CancellationToken cancellationToken) =>
        ShowAsync(() => new EnvApprovalViewModel(prompt) { Vault = Vault }, static model => new EnvApprovalWindow(model), cancellationToken);

    public ValueTask<ApprovalAnswer> AskAsync(SetPrompt prompt, CancellationToken cancellationToken) =>
        ShowAsync(() => new SetApprovalViewModel(prompt) { Vault = Vault }, static model => new SetApprovalWindow(model), cancellationToken);

    public ValueTask<ApprovalAnswer> AskAsync(TerminalEditPrompt prompt, CancellationToken cancellationToken) =>
        ShowAsync(() => new TerminalEditViewModel(prompt) { Vault = Vault }, static model => new TerminalEditWindow(model), cancellationToken);

    public ValueTask<ApprovalAnswer> AskAsync(ItemChangePrompt prompt, CancellationToken cancellationToken) =>
        ShowAsync(() => new ItemChangeViewModel(prompt) { Vault = Vault }, static model => new ItemChangeWindow(model), cancellationToken);

    public ValueTask<ApprovalAnswer> AskAsync(ShellLoadPrompt prompt, CancellationToken cancellationToken) =>
        ShowAsync(() => new ShellApprovalViewModel(prompt) { Vault = Vault }, static model => new ShellApprovalWindow(model), cancellationToken);

    public ValueTask<ApprovalAnswer> AskAsync(RunPrompt prompt, CancellationToken cancellationToken) =>
        ShowAsync(() => new RunApprovalViewModel(prompt) { Vault = Vault }, static model => new RunApprovalWindow(model), cancellationToken);

    /// <summary>A name that answers to more than one item: the pick window lists them; its answer carries the row picked.</summary>
    public async ValueTask<ItemPick> AskToPickAsync(ApprovalPrompt prompt, CancellationToken cancellationToken)
    {
        ItemPickViewModel? asked = null;
        var answer = await ShowAsync(() => asked = new ItemPickViewModel(prompt) { Vault = Vault }, static model => new ItemPickWindow(model), cancellationToken);
        return new ItemPick(answer, asked?.PickedIndex);
    }

    /// <summary>The save window takes the value from the person; an allowed answer carries it, and the field is wiped after.</summary>
    public async ValueTask<SaveAnswer> AskToSaveAsync(SavePrompt prompt, CancellationToken cancellationToken)
    {
        SaveValueViewModel? asked = null;
        try
        {
            var answer = await ShowAsync(() => asked = new SaveValueViewModel(prompt, new AvaloniaAppClipboard(() => Showing), TimeProvider.System) { Vault = Vault },
                static model => new SaveValueWindow(model), cancellationToken);
            return new SaveAnswer(answer, answer is ApprovalAnswer.ApprovedOnce or ApprovalAnswer.AlwaysAllowed ? asked?.Composed() : null);
        }
        finally
        {
            asked?.Dispose();
        }
    }

    /// <summary>The pairing window shows the code; its answer carries the name the person left in it.</summary>
    public async ValueTask<PairingAnswer> AskAsync(PairingPrompt prompt, CancellationToken cancellationToken)
    {
        PairingViewModel? asked = null;
        var answer = await ShowAsync(() => asked = new PairingViewModel(prompt) { Vault = Vault }, static model => new PairingWindow(model), cancellationToken);
        return new PairingAnswer(answer, asked?.Name);
    }

    /// <summary>Opens the window <paramref name="window"/> makes for the model <paramref name="model"/> makes, and waits for its answer.</summary>
    private async ValueTask<ApprovalAnswer> ShowAsync<TModel>(Func<TModel> model, Func<TModel, PromptWindow> window, CancellationToken cancellationToken)
        where TModel : PromptViewModel
    {
        try
        {
            return await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                var asked = model();
                var shown = window(asked);
                await using var withdrawn = cancellationToken.Register(() => Dispatcher.UIThread.Post(asked.Withdraw));
                Showing = shown;
                // Whether the app is in front is read before the prompt takes the focus.
                var earned = Notices?.Earned() == true;
                shown.Show();
                shown.Activate();
                var raised = earned ? Notices!.Raise(() => Dispatcher.UIThread.Post(shown.Activate)) : null;
                try
                {
                    return await asked.Answered;
                }
                finally
                {
                    // An answered question's notice is taken down with its window.
                    raised?.Remove();
                    Showing = null;
                    shown.Close();
                }
            });
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _unexpected?.Invoke(exception, CrashReporting.PromptSite);
            return ApprovalAnswer.Failed;
        }
    }
}
