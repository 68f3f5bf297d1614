/*
 * Outcome codes and small value sets for entry work: saving attachments, deleting, organising,
 * restoring and rotating, how far an agent can reach, and item kinds. Two flag sets are included:
 * the fields a search matched on and the character sets a generated password draws from. The flag
 * enums combine with bitwise OR, while the others name one case each.
 */
using System;

namespace Qualelia.Core
{
    public enum AttachmentSaveOutcome
    {
        Saved,

        NotFound,

        PathAlreadyExists,

        Failed,
    }

    public enum DeletionOutcome
    {
        NothingMatched,

        Recycled,

        DeletedPermanently,
    }

    /// <summary>How much of an entry an agent can reach.</summary>
    public enum ExposureReach
    {
        None,

        ProjectFields,

        Entry,
    }

    public enum GroupOutcome
    {
        NothingMatched,

        Created,

        Renamed,

        NameRefused,

        NameReserved,

        ParentMissing,

        DestinationOccupied,

        DestinationUnchanged,

        DestinationAmbiguous,

        Moved,

        Recycled,

        DeletedPermanently,

        NotEmpty,

        DestinationInside,

        Restored,
    }

    public enum ItemKind
    {
        /// <summary>
        /// Zero, the kind an unset ItemKind holds.
        /// </summary>
        None,

        Login,

        ApiKey,

        Database,

        Server,

        SecureNote,

        Card,

        Identity,

        SshKey,

        Wifi,

        Environment,
    }

    /// <summary>The fields a search matched on.</summary>
    [Flags]
    public enum MatchedFields
    {
        /// <summary>
        /// Each member is its own bit, so matches combine. A hit on both the title and the URL is
        /// Title | Url, which is 9, and None, 0, means no field matched.
        /// </summary>
        None = 0,

        Title = 1,

        GroupPath = 2,

        Username = 4,

        Url = 8,

        Tag = 16,
    }

    public enum OrganizeOutcome
    {
        NothingMatched,

        Renamed,

        Moved,

        NameRefused,

        DestinationMissing,

        DestinationUnchanged,

        DestinationOccupied,

        DestinationAmbiguous,

        /// <summary>
        /// Numbered 10 by hand, so it and Copied, 11, sit apart from NothingMatched through
        /// DestinationAmbiguous, which are 0 to 7. Stored numbers keep these values.
        /// </summary>
        RenamedAndMoved = 10,

        Copied,
    }

    /// <summary>The character sets a generated password draws from.</summary>
    [Flags]
    public enum PasswordAlphabet
    {
        None = 0,

        Lowercase = 1,

        Uppercase = 2,

        Digits = 4,

        Symbols = 8,

        /// <summary>
        /// 1 | 2 | 4 | 8 is 15, all four sets; Default &amp; ~Symbols leaves 7.
        /// </summary>
        Default = Lowercase | Uppercase | Digits | Symbols,
    }

    public enum PasteOutcome
    {
        Pasted,

        Empty,

        Refused,

        Unavailable,
    }

    public enum ProjectTagKind
    {
        None,

        Member,

        Malformed,
    }

    public enum RestoreOutcome
    {
        NothingMatched,

        Restored,

        RestoredToRoot,

        DestinationOccupied,
    }

    public enum RotateOutcome
    {
        Rotated,

        NotFound,

        Reserved,
    }

    public enum SecretRecipeKind
    {
        Characters,

        Words,
    }

    /// <summary>What became of the source after a move.</summary>
    public enum SourceCleanup
    {
        /// <summary>
        /// Zero, so a SourceCleanup that was never set reads as Deleted.
        /// </summary>
        Deleted,

        Changed,

        Missing,

        Unreadable,

        Stranded,
    }
}
