namespace Qualelia.Core.Approval;

/// <summary>
/// What a person did with the picker -- the same settlements a prompt has -- and
/// the item they picked from it.
/// </summary>
public readonly record struct ItemPick(ApprovalAnswer Answer, int? Picked)
{
    /// <summary>The pick when there is no channel to ask a person through.</summary>
    public static ItemPick NoChannel { get; } = new(ApprovalAnswer.NoChannel, null);
}
