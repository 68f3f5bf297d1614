/*
 * Outcome codes for vault work: changing a vault's access, creating a vault or keyfile, backups,
 * keyfile checks, key derivation functions, overwrites and item edits. It also holds the fixed
 * KDBX signature and the Argon2 settings a new vault is given. Apart from KdbxFormat, each enum
 * counts from zero in the order written.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using KeePassLib;
using KeePassLib.Cryptography;
using KeePassLib.Keys;

namespace Qualelia.Core
{
    public enum VaultAccessOutcome
    {
        Changed,

        NothingToChange,

        EmptyPassword,

        /// <summary>The two password entries do not match. Nothing is changed.</summary>
        PasswordsDoNotMatch,

        /// <summary>The change would leave the vault without a password. Nothing is changed.</summary>
        WouldLeaveNoPassword,

        NoKeyfileToRemove,

        KeyfileUnusable,

        KeyfileIsFragile,

        KeyfileIsThisVault,

        NoHardwareKeyToRemove,

        HardwareKeyNotFound,
    }

    public enum AccessHardwareKeyChange
    {
        /// <summary>
        /// AccessHardwareKeyChange and AccessKeyfileChange both run Keep 0, Attach 1, Remove 2, so
        /// an unset change means Keep.
        /// </summary>
        Keep,

        Attach,

        Remove,
    }

    public enum AccessKeyfileChange
    {
        Keep,

        Attach,

        Remove,
    }

    public enum VaultCreationOutcome
    {
        /// <summary>
        /// Shares member names with VaultAccessOutcome but not every number. EmptyPassword is 2 in
        /// both, but KeyfileUnusable is 5 here and 6 there, so a value from one must not be cast to
        /// the other.
        /// </summary>
        Created,

        PathAlreadyExists,

        EmptyPassword,

        PasswordsDoNotMatch,

        Failed,

        KeyfileUnusable,

        KeyfileIsFragile,

        KeyfileIsThisVault,

        HardwareKeyNotFound,
    }

    public enum VaultBackupOutcome
    {
        Written,

        SkippedRecent,
    }

    public enum VaultDestination
    {
        Free,

        Occupied,
    }

    public enum KeyfileCreationOutcome
    {
        Created,

        PathAlreadyExists,

        Unsupported,

        Failed,
    }

    public enum KeyfileForm
    {
        Xml,

        Binary32,

        Hex64,

        HashedFile,
    }

    public enum KeyfileOutcome
    {
        Accepted,

        Missing,

        Unreadable,

        Empty,

        IsAVault,

        XmlUnreadable,
    }

    public enum KeyDerivationFunction
    {
        /// <summary>
        /// Zero, so a function that was never set looks the same as one that is not recognised.
        /// </summary>
        Unknown,

        AesKdf,

        Argon2d,

        Argon2id,
    }

    /// <summary>The KDBX file signature and the key derivation settings new vaults use.</summary>
    public static class KdbxFormat
    {
        /// <summary>
        /// Together with FileSignature2, the two 32-bit values that a KDBX file opens with.
        /// </summary>
        public const uint FileSignature1 = 0x9AA2D903u;

        public const uint FileSignature2 = 0xB54BFB67u;

        public const ulong Argon2Iterations = 2UL;

        /// <summary>
        /// 64 × 1024 × 1024 is 67,108,864; the UL suffix makes the whole product a ulong.
        /// </summary>
        public const ulong Argon2Memory = 64UL * 1024 * 1024;

        public const uint Argon2Parallelism = 2u;

        /// <summary>
        /// 0x13 is 19, the number by which Argon2 version 1.3 is identified.
        /// </summary>
        public const uint Argon2Version = 0x13u;
    }

    /// <summary>
    /// Whether a file about to be written over is a vault, and which one.
    /// </summary>
    public enum VaultOverwrite
    {
        None,

        TheVault,

        TheVaultElsewhere,

        AnotherVault,
    }

    public enum ItemEditOutcome
    {
        NothingMatched,

        Edited,

        Unchanged,

        TitleRefused,
    }
}
