/*
 * Holds a started device login as one immutable value.
 */
namespace Qualelia.Core.Account;

/// <summary>
///     Device login, sans UI: redeeming a token gotten from a browser.
/// </summary>
/// <param name="Poll">
///     The redemption token a browser turns into the login -- secret, and never logged.
/// </param>
public sealed record LoginStarted(string Id, string Poll, string Code, DateTimeOffset ExpiresAt)
{
    /// <summary>
    /// Replaces the record's built-in text form, which would print Poll; ExpiresAt prints in
    /// round-trip format.
    /// </summary>
    public override string ToString() =>
        $"LoginStarted {{ Id = {Id}, Poll = (redacted), Code = {Code}, ExpiresAt = {ExpiresAt:O} }}";
}
