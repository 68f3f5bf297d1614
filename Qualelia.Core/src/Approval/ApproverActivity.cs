/*
 * Collects the pending requests of each kind for one approver at one moment, each kind in its own
 * read-only list. Only the general Waiting list must be passed in; every other kind defaults to an
 * empty list and is set through an object initializer.
 */
namespace Qualelia.Core.Approval;

/// <summary>A point-in-time view of what a single approver still has to answer.</summary>
public sealed record ApproverActivity(IReadOnlyList<WaitingRequest> Waiting)
{
    /// <summary>Handoff requests addressed to this approver.</summary>
    public IReadOnlyList<WaitingRun> WaitingRuns { get; init; } = [];

    /// <summary>Environment health requests addressed to this approver.</summary>
    public IReadOnlyList<WaitingEnv> WaitingEnvs { get; init; } = [];

    /// <summary>Environment edit requests addressed to this approver.</summary>
    public IReadOnlyList<WaitingEdit> WaitingEdits { get; init; } = [];

    /// <summary>Secret-set requests addressed to this approver.</summary>
    public IReadOnlyList<WaitingSet> WaitingSets { get; init; } = [];

    /// <summary>Profile save requests addressed to this approver.</summary>
    public IReadOnlyList<WaitingSave> WaitingSaves { get; init; } = [];

    /// <summary>Change requests addressed to this approver.</summary>
    public IReadOnlyList<WaitingChange> WaitingChanges { get; init; } = [];

    /// <summary>
    /// Shared instance whose lists are all empty, for an approver with nothing pending.
    /// </summary>
    public static ApproverActivity None { get; } = new([]);
}
