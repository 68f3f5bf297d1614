/*
 * Checks an "update_item" request in a fixed order: the shared item and reason check, then the
 * change name, then an optional expiry day. It returns the first problem it finds, or null with
 * the request turned into an ItemChange. Whenever a problem is returned, change is left at its
 * default value, so callers must read the problem before they use change.
 */
using System.Globalization;

namespace Qualelia.Core.Approval;

/// <summary>
/// The rules of an "update_item" request: which changes to a saved item can be
/// asked for, and how a new expiry date is written down.
/// </summary>
public static class ItemChangeRules
{
    public const string MoveToRecycleBin = "move_to_recycle_bin";

    public const string MarkExpired = "mark_expired";

    public const string MarkNeedsUpdate = "mark_needs_update";

    public const string ClearNeedsUpdate = "clear_needs_update";

    public const string Delete = "delete";

    /// <summary>The tag that marks an item as needing an update.</summary>
    public const string NeedsUpdateTag = "needs-update";

    /// <summary>A day is written down as yyyy-MM-dd, such as 2026-12-01.</summary>
    public const string DayFormat = "yyyy-MM-dd";

    /// <summary>
    /// Says whether a request asks for an item change Qualelia can make, and
    /// reads the day the change was given.
    /// </summary>
    public static CredentialRequestProblem? Check(Ipc.ItemChangeRequest request, out ItemChange change)
    {
        ArgumentNullException.ThrowIfNull(request);

        // change is an out parameter and must be assigned before any return, including the early
        // problem returns below.
        change = default;

        // The shared item check runs first, so a bad entry or reason is reported ahead of a bad
        // change name.
        var problem = CredentialRequestRules.Check(request.Entry, "password", request.Reason);

        if (problem is not null)
        {
            // The shared check names the refused value; this check's problems name the argument, as
            // the refusal ("the request's entry is ...") reads them, so the shared problem's Name
            // (entry or reason here) takes the value's place.
            return problem.ByName();
        }

        // Casting the first arm to a nullable type lets the fallback arm be null. String matching
        // is exact, so "Delete" or "delete " falls through to null.
        var kind = request.Change switch
        {
            MoveToRecycleBin => (ItemChangeKind?)ItemChangeKind.MoveToTrash,
            MarkExpired => ItemChangeKind.MarkExpired,
            MarkNeedsUpdate => ItemChangeKind.MarkNeedsUpdate,
            ClearNeedsUpdate => ItemChangeKind.ClearNeedsUpdate,
            Delete => ItemChangeKind.Delete,
            _ => null
        };

        if (kind is not ItemChangeKind changeKind)
        {
            return new CredentialRequestProblem(
                "change",
                "is move_to_recycle_bin, mark_expired, mark_needs_update, clear_needs_update or delete");
        }

        // An empty Expires means no day was given. Every kind is accepted then, and MarkExpired
        // carries null, which the prompt words as "now".
        if (request.Expires.Length == 0)
        {
            change = new ItemChange(changeKind, null);

            return null;
        }

        // A valid day is still refused with any other kind. For example, delete with "2026-12-01"
        // fails here.
        if (changeKind is not ItemChangeKind.MarkExpired)
        {
            return new CredentialRequestProblem("expires", "is given only with mark_expired");
        }

        // The parse is exact and uses the invariant culture. "2026-12-01" passes, while
        // "2026-12-1" or " 2026-12-01" fail because DateTimeStyles.None allows no padding.
        if (!DateOnly.TryParseExact(
            request.Expires,
            DayFormat,
            CultureInfo.InvariantCulture,
            DateTimeStyles.None,
            out var day))
        {
            return new CredentialRequestProblem(
                "expires",
                "is a day written as yyyy-MM-dd, such as 2026-12-01");
        }

        change = new ItemChange(changeKind, day);

        return null;
    }
}
