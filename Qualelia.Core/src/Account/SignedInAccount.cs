using System;

namespace Qualelia.Core.Account;

/// <summary>
/// A signed-in identity as held on this machine: who it was leased to and the lease itself.
/// </summary>
/// <remarks>
/// Carries a bearer token, which <see cref="ToString"/> leaves out.
/// </remarks>
public sealed record SignedInAccount(string AccountId, string Email, string Token, DateTimeOffset IssuedAt)
{
    /// <summary>Keeps the token out of any string this record leaks, including one built without asking for that.</summary>
    public override string ToString() =>
        $"SignedInAccount {{ AccountId = {AccountId}, Email = {Email}, Token = (redacted), IssuedAt = {IssuedAt:O} }}";
}
