namespace Qualelia.Core;

/// <summary>
/// The verdict on a file proposed as a vault's keyfile, and in what form it would open the vault.
/// </summary>
public readonly record struct KeyfileInspection(KeyfileOutcome Outcome, KeyfileForm Form)
{
    /// <summary>True iff the file was accepted.</summary>
    public bool Accepted => Outcome == KeyfileOutcome.Accepted;

    /// <summary>True iff the file was accepted in the hashed-file form.</summary>
    public bool IsFragile => Accepted && Form == KeyfileForm.HashedFile;
}
