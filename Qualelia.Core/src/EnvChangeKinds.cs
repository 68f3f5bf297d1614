/*
 * Outcome codes for exporting an environment file of references, and for what writing, pasting or
 * removing one environment value does.
 */
using System.Collections.Immutable;
using KeePassLib;
using KeePassLib.Cryptography;
using KeePassLib.Keys;
using KeePassLib.Resources;

namespace Qualelia.Core
{
    /// <summary>
    /// How exporting an environment file of references ended.
    /// </summary>
    public enum EnvReferenceExportOutcome
    {
        Written,

        NoProject,

        NoProfile,

        /// <summary>Stopped before anything was written.</summary>
        Refused,

        OverVault,

        /// <summary>The target could not be written.</summary>
        Unwritable,
    }

    /// <summary>
    /// What writing one environment value does to the field it lands on.
    /// </summary>
    public enum EnvWriteChange
    {
        New,

        Replaces,

        /// <summary>Already holds this value.</summary>
        Unchanged,
    }

    /// <summary>What pasting one environment value does to the field it lands on.</summary>
    public enum EnvPasteChange
    {
        /// <summary>
        /// Repeats EnvWriteChange's New, Replaces and Unchanged with the same numbers, 0 to 2, and
        /// adds Refused as 3.
        /// </summary>
        New,

        Replaces,

        Unchanged,

        Refused,
    }

    /// <summary>How removing an environment value ended.</summary>
    public enum EnvRemoveOutcome
    {
        /// <summary>
        /// Zero, so an unset EnvRemoveOutcome reads as NothingMatched; FieldRemoved is 3.
        /// </summary>
        NothingMatched,

        Ambiguous,

        Refused,

        FieldRemoved,
    }
}
