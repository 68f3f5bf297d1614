namespace Qualelia.Core.Approval;

/// <summary>
/// What an "update_item" request amounts to, said in the kinds a person is
/// shown and the store acts on.
/// </summary>
/// <param name="Kind">The change asked for.</param>
/// <param name="Expires">The day to mark it expired as, only with <see cref="ItemChangeKind.MarkExpired"/>.</param>
public readonly record struct ItemChange(ItemChangeKind Kind, DateOnly? Expires)
{
    /// <summary>
    /// True when a person is asked about the change.
    /// </summary>
    /// <remarks>
    /// Marking or clearing the needs-update tag is made without asking.
    /// </remarks>
    public bool Asks => Kind is not (ItemChangeKind.MarkNeedsUpdate or ItemChangeKind.ClearNeedsUpdate);
}
