namespace Qualelia.Core.Recommendations;

/// <summary>
/// A record's estimate and what it already states - the one carrier the read returns, kept internal: <see cref="PasswordHealthCheck.Check"/>
/// is the published interface, and the digest stays where two entries compare: here.
/// </summary>
internal sealed record EntryPasswordHealth(
    EntryName Entry,
    string Uuid,
    uint? Bits,
    string? Digest,
    DateTimeOffset? Expires,
    bool Excluded)
{
    /// <summary>
    /// The entry's title alone, so the digest never appears in text output.
    /// </summary>
    public override string ToString() => Entry.Title;
}
