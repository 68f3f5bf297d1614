/*
 * Records and reads the single vault path this machine uses, kept as the Vault field of the
 * settings file that AppSettings loads and saves. Choose loads the settings, folds the path to its
 * full form, then either stops early or writes, and confirms the write by reading the file back
 * through Read and comparing with Same. Same is the shared identity test that LocalAccount and
 * RememberedVaults also use for every path comparison. FullPath turns arbitrary text into a full
 * path, or null when the text is not a path.
 */
using Qualelia.Core.Audit;

namespace Qualelia.Core.Settings;

/// <summary>
/// The vault the machine is reading, kept in Qualelia's own settings (`AppSettings.Vault`).
/// </summary>
/// <remarks>
/// The write gates on reading back the on-disk value, not on the save's own report: a silently dropped
/// write (an unwritable settings file, one out of room) must not report the choice.
/// </remarks>
public static class ChosenVault
{
    /// <summary>The path the machine chose, or null when it has chosen none.</summary>
    public static string? Read(string home) => AppSettings.Load(QualeliaHome.SettingsPath(home)).Vault;

    /// <summary>Records the vault the machine reads.</summary>
    /// <param name="home">The data directory.</param>
    /// <param name="vaultPath">The path to record; folded to its full path first.</param>
    /// <param name="onlyIfNone">Record only when nothing is chosen yet.</param>
    /// <returns>The outcome for the caller's reply.</returns>
    public static ChooseOutcome Choose(string home, string vaultPath, bool onlyIfNone)
    {
        // A null or empty path throws instead of returning an outcome, so callers must check user
        // text before calling.
        ArgumentException.ThrowIfNullOrEmpty(vaultPath);

        var settings = QualeliaHome.SettingsPath(home);
        // When TryLoad fails, the method returns before any save, so a settings file it cannot
        // read is not overwritten here.
        if (!AppSettings.TryLoad(settings, out var current))
            return ChooseOutcome.Unreadable;

        // The path is folded before any comparison or write, so a relative "vaults/a" is compared
        // and recorded as its absolute form under the current directory.
        var chosen = Path.GetFullPath(vaultPath);
        var held = current.Vault;
        if (held is not null)
        {
            // With onlyIfNone set, any existing choice wins, even one naming the same vault, and
            // the result is AlreadyChosen rather than Chosen.
            if (onlyIfNone)
                return ChooseOutcome.AlreadyChosen;
            // Re-choosing the held vault reports Chosen without a save and without the CanRecord
            // check.
            if (Same(held, chosen))
                return ChooseOutcome.Chosen;
        }

        if (!AppSettings.CanRecord(chosen))
            return ChooseOutcome.Unrecordable;

        // Both the save's own report and a read-back that Same matches to the chosen path are
        // required; a save that reports success but leaves another value on disk yields
        // NotWritten.
        return AppSettings.Save(settings, current with { Vault = chosen }) && Same(Read(home), chosen)
            ? ChooseOutcome.Chosen
            : ChooseOutcome.NotWritten;
    }

    /// <summary>Whether two recorded vault paths name one vault, by <see cref="PathIdentity.SameFile"/>; every identity comparison reaches here.</summary>
    public static bool Same(string? left, string? right) =>
        left is not null && right is not null && PathIdentity.SameFile(left, right);

    /// <summary>The path's full form, or null when the text is not a path at all.</summary>
    internal static string? FullPath(string text)
    {
        // Empty text returns null here and never reaches GetFullPath.
        if (text.Length == 0)
            return null;

        try
        {
            return Path.GetFullPath(text);
        }
        catch (Exception error) when (
            error is ArgumentException
            or NotSupportedException
            or PathTooLongException)
        {
            // Only these three path-format failures become null; any other exception from
            // GetFullPath still propagates to the caller.
            return null;
        }
    }
}
