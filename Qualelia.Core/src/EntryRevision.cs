namespace Qualelia.Core;

/// <summary>One superseded state of an entry, as a source kept it.</summary>
/// <param name="Index">The source's own index of this state.</param>
/// <param name="ModifiedUtc">When this state was last modified, in the source's own reckoning.</param>
/// <param name="Fields">The entry as it stood, secrets in the clear.</param>
/// <param name="Tags">Its tags.</param>
/// <param name="CustomFields">Its named values.</param>
public sealed record EntryRevision(
    int Index, DateTime ModifiedUtc, VaultEntry Fields, IReadOnlyList<string> Tags, IReadOnlyList<EntryField> CustomFields);
