/*
 * Codes for reading and writing .env files: why a file could not be read, and the kinds of note
 * attached to a value read or written.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using KeePassLib.Resources;

namespace Qualelia.Core
{
    /// <summary>
    /// Why a .env file could not be read.
    /// </summary>
    public enum DotEnvFileFailure
    {
        None,

        Missing,

        /// <summary>Too large to be read as a .env file.</summary>
        TooLarge,

        Unreadable,
    }

    /// <summary>
    /// Something worth noting about a value read from a .env file.
    /// </summary>
    public enum DotEnvNoteKind
    {
        /// <summary>
        /// Both note enums start at 1, so zero names no note kind.
        /// </summary>
        InlineCommentRemoved = 1,

        LiteralInterpolation = 2,
    }

    /// <summary>Something worth noting about a value written to a .env file.</summary>
    public enum DotEnvWriteNoteKind
    {
        EscapeDialect = 1,
    }
}
