using System.Diagnostics.Contracts;
using KeePassLib;
using KeePassLib.Cryptography;
using Qualelia.Core.Audit;

namespace Qualelia.Core
{
    /// <summary>
    /// How resolving a project's environment ended.
    /// </summary>
    public enum EnvOutcome
    {
        Resolved,

        NoProject,

        Unusable,

        Unsaved,

        ChangedOnDisk,

        Unreadable,

        Locked,

        Declined,

        ChangedWhileAsked,

        NoSession,

        TooLarge,

        Invalid,

        NoProfile,

        Unauthorized,
    }

    /// <summary>The state of one cell when comparing environment values.</summary>
    public enum EnvCellState
    {
        Set,

        Missing,

        Unusable,
    }

    /// <summary>How two environment values differ.</summary>
    public enum EnvDiffKind
    {
        Missing,

        Unusable,

        SameValue,
    }
}
