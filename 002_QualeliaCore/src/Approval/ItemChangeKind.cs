namespace Qualelia.Core.Approval;

/// <summary>What an agent asks to do to an item.</summary>
public enum ItemChangeKind
{
    MoveToTrash,
    MarkExpired,
    MarkNeedsUpdate,
    ClearNeedsUpdate,
    Delete,
}
