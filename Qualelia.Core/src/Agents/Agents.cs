/*
 * Settings for agent access: how saving an agent's settings ended, the Ask, Allow or Block a rule
 * gives, the kinds of field an agent can ask for, and the level a rule is set at.
 */
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Channels;
using KeePassLib;
using KeePassLib.Cryptography;
using KeePassLib.Cryptography.Cipher;
using KeePassLib.Delegates;
using KeePassLib.Keys;
using KeePassLib.Serialization;

namespace Qualelia.Core.Agents
{
    /// <summary>How saving an agent's settings ended.</summary>
    public enum AgentSaveOutcome
    {
        Saved,

        Unchanged,

        Refused,

        Locked,

        ChangedOnDisk,

        Failed,
    }

    /// <summary>What a rule says about a category of field.</summary>
    public enum CategoryRule
    {
        /// <summary>
        /// Ask is zero, so a CategoryRule that was never set asks rather than allows or blocks.
        /// </summary>
        Ask,

        Allow,

        Block,
    }

    /// <summary>The kinds of field an agent can ask for.</summary>
    public enum FieldCategory
    {
        /// <summary>
        /// Url is written first but numbered 8. The values run Username 0 through Passkey 7, then
        /// Url 8, Card 9 and Identity 10. Stored or compared numbers follow these values, not the
        /// order written, and an unset FieldCategory is Username.
        /// </summary>
        Url = 8,

        Username = 0,

        Password,

        CustomField,

        ProjectVariable,

        Totp,

        Notes,

        Attachment,

        Passkey,

        Card = 9,

        Identity,
    }

}
