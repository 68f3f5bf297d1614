/*
 * Carries the outcome of a peek or an open back to the recipient's window: how it ended, the
 * decrypted payload if there is one, and the views left. Expiry, what the view cost, the sender
 * and the account are set by initializer. ShareOpener builds every instance. A failure always
 * leaves Payload null and mostly leaves ViewsLeft null too.
 */
using Qualelia.Core.Account;

namespace Qualelia.Core.Sharing;

/// <summary>What the recipient's window renders: the contents, the views left, how it
/// ended, and words it would tell its user.</summary>
/// <param name="End">What happened, in the vocabulary the window acts on:
/// nothing is telegraphed by a sentinel string.</param>
/// <param name="Payload">The contents, when opening found and decrypted them; else null.</param>
/// <param name="ViewsLeft">The views left after this opening when known; else null.</param>
/// <param name="Message">Why, in words a user reads, when <paramref name="End"/> isn't
/// <see cref="ShareOpenEnd.Opened"/>; empty when it is.</param>
public sealed record ShareOpened(ShareOpenEnd End, SharePayload Payload, int? ViewsLeft, string Message) {
    /// <summary>When the link stops opening, in UTC; null when it named no date.</summary>
    public DateTimeOffset? ExpiresAt { get; init; }

    /// <summary>What opening this link is known to have cost (<see cref="ShareViewSpent"/>).</summary>
    public ShareViewSpent Spent { get; init; }

    /// <summary>Who sent this, signed in; null when they weren't.</summary>
    public string SharedBy { get; init; }

    /// <summary>
    /// The account this link opened as, or for a peek the account it would open
    /// as; null for a link on another server, or when no account was signed in.
    /// </summary>
    public SignedInAccount OpensAs { get; init; }

    /// <summary>
    /// Overrides the generated record text so the opening account is named by its Email only, not
    /// printed as a whole object.
    /// </summary>
    override public string ToString() {
        return $"ShareOpened {{ End = {End}, Payload = {Payload}, ViewsLeft = {ViewsLeft}, "
            + $"ExpiresAt = {ExpiresAt}, Spent = {Spent}, SharedBy = {SharedBy}, OpensAs = {OpensAs?.Email}, Message = {Message} }}";
    }
}
