/*
 * Resolves an optional item path for the environment checks, giving a sanitized message when a
 * named path finds nothing.
 */
using Qualelia.Core.Approval;

namespace Qualelia.Core.Editing;

public static partial class TerminalEdits
{
    /// <summary>Resolves a path the request named, without requiring one.</summary>
    private static bool TryEntry(Vault vault, string? path, out EntryName? entry, out string error)
    {
        entry = null;
        error = string.Empty;
        // When no path is given (null or empty, as the pipe hands an absent entry), this succeeds
        // with a null entry rather than an error.
        if (string.IsNullOrEmpty(path))
        {
            return true;
        }

        var found = vault.Find(path);
        if (found is null)
        {
            error = "no item '" + EntryNameSanitizer.SanitizePath(path, 16, EntryNameSanitizer.MaximumLength).Text + "'";
            return false;
        }

        // The entry is rebuilt from the found item, so callers compare and address the vault's own
        // name rather than the typed path.
        entry = EntryName.Of(found);
        return true;
    }

    /// <summary>The reason given when the vault changed after the preview was shown.</summary>
    private const string StaleReason =
        "the vault changed while you were asked; nothing was written";
}
