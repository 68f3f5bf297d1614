/*
 * Describes an import: one IExportReader per exporting program recognises its file from the name
 * and first bytes, then reads the whole file, up to its MaximumBytes, into credentials. Names that
 * would collide, with the vault or within the input, are flagged and resolved by keeping both or
 * skipping.
 */
using Qualelia.Core.Audit;
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Import;

/// <summary>What to do with an imported item whose name is taken.</summary>
public enum CollisionDecision { KeepBoth, Skip }

/// <summary>Whether a name in the input collides with another.</summary>
public enum ExportCollision
{
    None,

    /// <summary>The vault already holds an item with that name.</summary>
    VaultItem,

    /// <summary>The input itself holds two credentials that would share it.</summary>
    ExportItem,
}

/// <summary>
/// One exporting program's format reader.
/// </summary>
public interface IExportReader
{
    string Format { get; }

    /// <summary>The largest file this reader accepts.</summary>
    int MaximumBytes { get; }

    /// <summary>Whether these bytes look like what this program exports.</summary>
    bool Recognizes(string fileName, ReadOnlySpan<byte> start);

    /// <summary>Turns the whole file into every credential it holds.</summary>
    ExportContents Read(ReadOnlySpan<byte> file);
}

/// <summary>What part of an export is taken in.</summary>
internal enum ImportScope
{
    /// <summary>
    /// WholeGroup is zero, so a default scope takes in the whole group; EntriesOnly is set to 2.
    /// </summary>
    WholeGroup = 0,

    EntriesOnly = 2,
}
