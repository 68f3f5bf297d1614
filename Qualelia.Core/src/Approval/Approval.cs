using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Json;
using Qualelia.Core.Account;
using Qualelia.Core.Activity;
using Qualelia.Core.Audit;
using KeePassLib;
using KeePassLib.Cryptography;
using KeePassLib.Keys;
using KeePassLib.Security;
using KeePassLib.Serialization;
#if !NET5_0_OR_GREATER
using System.Runtime.CompilerServices;
#endif

namespace Qualelia.Core.Approval
{
    /// <summary>The answer to an approval question.</summary>
    public enum ApprovalAnswer
    {
        NoChannel,

        Denied = 2,

        TimedOut,

        Cancelled,

        Busy,

        Cooldown,

        Failed,

        ApprovedOnce,

        AlwaysAllowed,
    }

    /// <summary>Why a credential could not be handed out.</summary>
    public enum CredentialFailure
    {
        None,

        VaultLocked,

        NotFound,

        Ambiguous,

        NoSuchField,

        Empty,

        Failed,

        ChangedOnDisk,

        Unsaved,

        Unfilled,

        /// <summary>The item has no one-time code to give.</summary>
        NoCode,

        /// <summary>The field's content is too large to hand to an agent.</summary>
        TooLarge,
    }
}
