/*
 * Decides whether a delayed clipboard clear may still empty the clipboard. It compares what the
 * clipboard holds now with the bytes the paste put there, and it always clears when the read
 * failed.
 */
using System.Security.Cryptography;

namespace Qualelia.Core.Clipboard;

/// <summary>
/// Decides whether a delayed clipboard clear should still clear.
///
/// <para>
/// The clear runs some seconds after a paste and sets the clipboard to
/// empty if it still holds what the paste put there. Any copy made in
/// between has changed it, and that copy is not ours to throw away.
/// </para>
///
/// <para>
/// When the clipboard could not be read, on a timeout or because another
/// program held it open, it may still hold what the paste put there, so
/// the clear goes ahead.
/// </para>
/// </summary>
public static class ClipboardClear
{
    /// <summary>How long a plain paste keeps its text on the clipboard.</summary>
    public static TimeSpan DefaultWindow { get; } = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Whether to clear, given what the clipboard holds now.
    /// <paramref name="readSucceeded"/> says whether the read that
    /// produced <paramref name="current"/> got the clipboard at all: a
    /// refused, timed-out, or blocked read is cleared, since nobody could
    /// see whether the pasted content is still there.
    /// </summary>
    public static bool Should(bool readSucceeded, ReadOnlySpan<byte> current, ReadOnlySpan<byte> expected)
    {
        // FixedTimeEquals gives false when the lengths differ, and its running time does not
        // depend on where the bytes differ. For example, a failed read returns true whatever
        // current holds, and a read that returns changed bytes returns false, so the newer copy
        // stays on the clipboard.
        return !readSucceeded || CryptographicOperations.FixedTimeEquals(current, expected);
    }
}
