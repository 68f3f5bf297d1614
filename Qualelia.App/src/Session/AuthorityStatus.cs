/*
 * What the window says about a vault's authority: locked, held by another program, serving agents
 * at an endpoint for one unlock, or not serving and why.
 */
using Qualelia.Core.Ownership;

namespace Qualelia.App.Session;

/// <summary>The state of a vault's authority, as the window shows it.</summary>
internal abstract record AuthorityStatus
{
    internal sealed record Locked : AuthorityStatus;

    internal sealed record HeldBy(VaultHolder Holder) : AuthorityStatus;

    /// <param name="Session">The unlock served.</param>
    /// <param name="Address">The endpoint it is served at.</param>
    /// <param name="Owner">This process, holding the vault.</param>
    internal sealed record Serving(string Session, string Address, VaultHolder Owner) : AuthorityStatus;

    internal sealed record NotServing(string Reason) : AuthorityStatus;
}
