using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using KeePassLib;
using KeePassLib.Collections;
using KeePassLib.Cryptography;
using KeePassLib.Keys;
using KeePassLib.Serialization;

namespace Qualelia.Core
{
    public enum VaultMergeOutcome
    {
        Merged,

        /// <summary>The source and the destination are different vaults.</summary>
        AnotherVault,

        /// <summary>The source or the destination holds two entries with one UUID.</summary>
        DuplicateUuids,
    }

    /// <summary>
    /// How a merge-and-save ended.
    /// </summary>
    public enum VaultMergeSaveOutcome
    {
        Saved,

        Updated,

        Unchanged,

        KeyRefused,

        HardwareKeyUnanswered,

        Unreadable,

        BelowKdbx4,

        AnotherVault,

        /// <summary>One of the two files holds two entries with one UUID.
        /// Nothing was written.</summary>
        DuplicateUuids,

        /// <summary>The destination file changed before anything was written.</summary>
        ChangedAgain,

        /// <summary>The save failed at the write itself.</summary>
        SaveFailed,

        /// <summary>The destination was locked, and nothing was written.</summary>
        Locked,
        Nothing,
        Revoked,
    }
}
