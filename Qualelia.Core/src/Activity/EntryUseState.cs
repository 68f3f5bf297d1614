/*
 * Defines a three-member enumeration whose underlying values follow declaration order: 0, 1 and 2.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Channels;
using KeePassLib;
using KeePassLib.Cryptography;
using KeePassLib.Cryptography.Cipher;
using KeePassLib.Delegates;
using KeePassLib.Keys;
using KeePassLib.Serialization;

namespace Qualelia.Core.Activity
{
    /// <summary>How recently an entry's credential was used.</summary>
    public enum EntryUseState
    {
        /// <summary>
        /// Idle comes first, so it equals zero and is the value a default-initialized field of this
        /// type holds.
        /// </summary>
        Idle,

        Recent,

        InUse,
    }
}
