/*
 * Holds one listed agent token's display text. IsConfirmingRevoke is init-only, so a row that asks
 * before revoking is a new copy of the record.
 */
namespace Qualelia.App.ViewModels;

// One scoped, revocable agent token as listed: its name, prefix, scope and when it stops.
internal sealed record ScopedTokenRow(
    string Id, string Name, string Preview, string Scope, string Expires, bool IsExpired)
{
    // Whether the row asks to confirm revoking this token.
    internal bool IsConfirmingRevoke { get; init; }

    internal string RevokePrompt => "Revoke " + Name + "? It stops working for good.";
}
