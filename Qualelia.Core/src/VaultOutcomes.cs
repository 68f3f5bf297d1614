using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using KeePassLib;
using KeePassLib.Cryptography;
using KeePassLib.Keys;

namespace Qualelia.Core
{
    /// <summary>
    /// How reading a vault's saved state ended.
    /// </summary>
    public enum SavedRead
    {
        Current,

        Unsaved,

        ChangedOnDisk,

        Unreadable,
    }

    /// <summary>The save state of an open vault.</summary>
    public enum VaultSaveStatus
    {
        Saved,

        Unsaved,

        ChangedOnDisk,

        Unreadable,

        /// <summary>The last save could not write the file.</summary>
        Failed,

        /// <summary>The file changed on disk while this copy holds changes of its own.</summary>
        Conflict,
    }
}
