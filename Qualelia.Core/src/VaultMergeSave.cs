namespace Qualelia.Core;

/// <summary>What merging two copies of one vault and saving the result came to.</summary>
public sealed record VaultMergeSave(VaultMergeSaveOutcome Outcome, string Reason)
{
    /// <summary>The merged copy, if any.</summary>
    public Vault? Copy { get; init; }

    /// <summary>What came of the merge, if reported.</summary>
    public VaultMergeReport? Report { get; init; }

    /// <summary>The backup kept of the file, if any.</summary>
    public VaultBackup? Kept { get; init; }

    /// <summary>What the save left out of the file, if anything.</summary>
    public VaultLeftBehind? LeftBehind { get; init; }

    /// <summary>True when the save could not be confirmed as written to the disk.</summary>
    public bool Unflushed { get; init; }

    /// <summary>True when the merge was recorded.</summary>
    public bool Recorded { get; init; }

    /// <summary>The specific words for why nothing was saved, so that each thing is said the same way at every place that looks at the file.</summary>
    public static string Refusal(VaultMergeSaveOutcome outcome, string reason) => outcome switch
    {
        VaultMergeSaveOutcome.AnotherVault => "the file now holds another vault",
        VaultMergeSaveOutcome.BelowKdbx4 =>
            "the file uses an older KeePass format, which qualelia does not merge; choose the newer format in KeePassXC's database settings",
        VaultMergeSaveOutcome.DuplicateUuids =>
            $"two items in one copy share an identity, which KeePass does not allow",
        VaultMergeSaveOutcome.HardwareKeyUnanswered =>
            "your hardware key did not answer; qualelia asks it again when you save or the file changes",
        VaultMergeSaveOutcome.Unreadable =>
            "the file could not be read, as while a program is still writing it; qualelia tries again when it changes",
        VaultMergeSaveOutcome.ChangedAgain =>
            "the file kept changing while qualelia merged it; qualelia tries again when it changes",
        VaultMergeSaveOutcome.KeyRefused =>
            "the password or key you unlocked with no longer opens the file",
        _ => "the merged vault could not be saved: " + reason?.TrimEnd('.')
    };
}
