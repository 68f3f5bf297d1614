namespace Qualelia.Core.Approval;

/// <summary>
/// Qualelia holds no presenter of its own: a surface that can take a question implements this.
/// Every ask other than <see cref="AskAsync(ApprovalPrompt, CancellationToken)"/> answers that there is no channel
/// unless the surface overrides it.
/// </summary>
public interface IApprovalChannel
{
    /// <summary>
    /// A credential read, or the release of one received value onto a host action.
    /// </summary>
    ValueTask<ApprovalAnswer> AskAsync(ApprovalPrompt prompt, CancellationToken cancellationToken);

    /// <summary>
    /// Asks the person to pick an item. Only a surface that can take that list answers it.
    /// </summary>
    ValueTask<ItemPick> AskToPickAsync(ApprovalPrompt prompt, CancellationToken cancellationToken)
        => ValueTask.FromResult(ItemPick.NoChannel);

    /// <summary>
    /// Asks where what a save script captured goes. Only a surface that can put that before the person answers it.
    /// </summary>
    ValueTask<SaveAnswer> AskToSaveAsync(SavePrompt prompt, CancellationToken cancellationToken)
        => ValueTask.FromResult(SaveAnswer.NoChannel);

    /// <summary>A script's ordinary ask to write or delete one item. Only a surface that can put that before the person answers it.</summary>
    ValueTask<ApprovalAnswer> AskAsync(ItemChangePrompt prompt, CancellationToken cancellationToken)
        => ValueTask.FromResult(ApprovalAnswer.NoChannel);

    /// <summary>A script's ordinary ask to change one already-saved item's value. Only a surface that can put that before the person answers it.</summary>
    ValueTask<ApprovalAnswer> AskAsync(SetPrompt prompt, CancellationToken cancellationToken)
        => ValueTask.FromResult(ApprovalAnswer.NoChannel);

    /// <summary>A script's ordinary ask toward named environment variables. Only a surface that can put that before the person answers it.</summary>
    ValueTask<ApprovalAnswer> AskAsync(EnvReleasePrompt prompt, CancellationToken cancellationToken)
        => ValueTask.FromResult(ApprovalAnswer.NoChannel);

    /// <summary>A script's ordinary ask to load into a shell. Only a surface that can put that before the person answers it.</summary>
    ValueTask<ApprovalAnswer> AskAsync(ShellLoadPrompt prompt, CancellationToken cancellationToken)
        => ValueTask.FromResult(ApprovalAnswer.NoChannel);

    /// <summary>A script's ordinary ask to run something. Only a surface that can put that before the person answers it.</summary>
    ValueTask<ApprovalAnswer> AskAsync(RunPrompt prompt, CancellationToken cancellationToken)
        => ValueTask.FromResult(ApprovalAnswer.NoChannel);

    /// <summary>A script's ordinary ask to edit then send to the terminal. Only a surface that can put that before the person answers it.</summary>
    ValueTask<ApprovalAnswer> AskAsync(TerminalEditPrompt prompt, CancellationToken cancellationToken)
        => ValueTask.FromResult(ApprovalAnswer.NoChannel);

    /// <summary>A pairing request. Only a surface that can put that before the person answers it.</summary>
    ValueTask<PairingAnswer> AskAsync(PairingPrompt prompt, CancellationToken cancellationToken)
        => ValueTask.FromResult(PairingAnswer.NoChannel);
}
