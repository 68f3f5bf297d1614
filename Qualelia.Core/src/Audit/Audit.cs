using System.Buffers;
using System.Buffers.Text;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Security.Cryptography;
using System.Text.Json;
#if !NET7_0_OR_GREATER
using System.Runtime.CompilerServices;
#endif

namespace Qualelia.Core.Audit
{
    /// <summary>What is wrong with an audit chain.</summary>
    public enum AuditChainFault
    {
        Altered,

        Unlinked,

        Restarted,

        Torn,

        Foreign,

        SequenceGap,

        Unverifiable = 8,

        Forged,

        Unsealed,
    }

    /// <summary>The verdict of checking an audit chain.</summary>
    public enum AuditChainVerdict
    {
        Empty,

        Intact,

        Broken,

        Unreadable,
    }

    /// <summary>How an audit compaction was checked.</summary>
    public enum AuditCompactionCheck
    {
        None,

        NotChecked,

        OtherVault,

        Verified,

        Failed,
    }

    /// <summary>How an audit compaction ended.</summary>
    public enum AuditCompactionOutcome
    {
        Compacted,

        Unchanged,

        Refused,
    }

    /// <summary>How — or whether — an action was decided.</summary>
    public enum AuditDecision
    {
        Denied,

        Granted,
    }

    /// <summary>What kind of line an audit file holds.</summary>
    internal enum AuditLineKind
    {
        Foreign,

        Chained = 2,

        Newer,

        Torn,
    }
}
