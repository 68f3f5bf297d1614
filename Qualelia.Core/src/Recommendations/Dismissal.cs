namespace Qualelia.Core.Recommendations;

/// <summary>
/// One declared dismissal - a health finding ("this password is weak", "this password is reused", "this password expired")
/// the user has seen and decided not to act on.
/// </summary>
/// <remarks>
/// <c>Key</c> names what the dismissal is about: the problem class for a weak or reused dismissal, the password's expiry
/// instant for an expired one.
/// </remarks>
/// <param name="Vault">The vault's fingerprint.</param>
/// <param name="Entry">The entry's UUID, as a lowercase 32-hex string.</param>
/// <param name="Kind">The dismissed finding's kind name.</param>
/// <param name="Key">What the dismissal is about, scoped to its <paramref name="Kind"/>.</param>
public sealed record Dismissal(string Vault, string Entry, string Kind, string Key);
