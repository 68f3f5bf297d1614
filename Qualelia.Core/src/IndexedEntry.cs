/*
 * Holds a search item as a listing plus the login details a match needs: its kind, canonical
 * origin, username and referenced item ids. It also produces a redacted copy for a given exposure
 * reach. Within is the one operation: it narrows the listing through the listing's own Within and
 * keeps the login details only at the entry reach.
 */
using System.Collections.Generic;
using System.Linq;
using Qualelia.Core.Browser;

namespace Qualelia.Core;

/// <summary>
/// An item the search matches against: the listed item plus what identifies a login entry to the sites and
/// programs it serves — the <see cref="Qualelia.Core.Browser.WebOrigin"/> its login URL canonicalises to, the username a pasted
/// credential must match, and the other items the entry's bundle references — none on
/// a note.
/// </summary>
/// <param name="Listing">The entry, as reachable from this vault's screen — its project membership only.</param>
/// <param name="Kind">Whether the item's type is the password-manager login or the secure-note type.</param>
/// <param name="Origin">The origin the login's URL canonicalises to — present only for a login whose URL parses.</param>
/// <param name="Username">The login's stored username — a pasted credential applies only where this matches.</param>
public sealed record IndexedEntry(
    ListedEntry Listing,
    ItemKind Kind,
    WebOrigin? Origin,
    string? Username)
{
    /// <summary>The custom-field key an item's reference list lives under (<see cref="References"/>).</summary>
    public const string HostField = "Host";

    /// <summary>
    /// The item ids this item's bundle references — read off the item's own <c>Host</c> custom data,
    /// present for a login and a note alike, empty when it declares none.
    /// </summary>
    public IReadOnlyList<string> References { get; init; } = [];

    /// <summary>The project membership this item carries — the listing's.</summary>
    public IReadOnlyList<string> Projects => Listing.Projects;

    /// <summary>
    /// The record as it may be exposed at <paramref name="reach"/>: the listing is narrowed to the same reach,
    /// and below <see cref="ExposureReach.Entry"/> the origin, the username and the references are dropped.
    /// </summary>
    /// <param name="reach">The reach whose ceiling the result sits at.</param>
    /// <returns>The record with what no process could have carried at that reach redacted.</returns>
    public IndexedEntry Within(ExposureReach reach)
    {
        // The test is equality, so every reach other than Entry gets the redacted form, however
        // the enum is ordered, while Kind is always kept.
        var atEntryReach = reach == ExposureReach.Entry;
        // The with-expression copies this record and replaces only the listed members, so the
        // original is left unchanged; for example, at any non-Entry reach a login with an Origin
        // and References ["a","b"] comes back with a null Origin, a null Username and an empty
        // References list.
        return this with
        {
            Listing = Listing.Within(reach),
            Origin = atEntryReach ? Origin : null,
            Username = atEntryReach ? Username : null,
            References = atEntryReach ? References : []
        };
    }
}
