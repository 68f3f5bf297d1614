/*
 * Keeps the set of vault paths that this device's accounts unlock, stored in the settings'
 * AccountVaults list and capped at MaximumVaults. Hold adds a full path at the front of the list
 * and confirms it by reloading, while Release filters out every entry that Same matches. Both load
 * with TryLoad and return false when the settings cannot be read. Every identity test goes through
 * ChosenVault.Same, so two spellings of one file count as one entry.
 */
using Qualelia.Core.Audit;

namespace Qualelia.Core.Settings;

/// <summary>
/// The vaults this device's accounts unlock, a set rather than a choice (<see cref="ChosenVault"/> is the
/// one chosen vault), kept in Qualelia's own settings file.
/// </summary>
public static class LocalAccount
{
    /// <summary>What the interface calls "this device's accounts".</summary>
    public static string Name => OperatingSystem.IsMacOS() ? "On this Mac" : "On this PC";

    /// <summary>The most accounts held at once, a runaway guard.</summary>
    public const int MaximumVaults = 16;

    /// <summary>The vaults the setting holds.</summary>
    public static IReadOnlyList<string> Vaults(string home) => AppSettings.Load(QualeliaHome.SettingsPath(home)).AccountVaults;

    /// <summary>
    /// Record a vault whose account was just added. True once it is held.
    /// </summary>
    public static bool Hold(string home, string vaultPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(vaultPath);
        var settings = QualeliaHome.SettingsPath(home);
        if (!AppSettings.TryLoad(settings, out var current))
            return false;

        // A known path re-holds nothing; a new one past the bound, or one the settings cannot record,
        // is refused before any write.
        var full = Path.GetFullPath(vaultPath);
        // The duplicate check runs before the bound, so holding an already known vault returns
        // true even when the list already has 16 entries.
        if (current.AccountVaults.Any(held => ChosenVault.Same(held, full)))
            return true;
        if (current.AccountVaults.Count >= MaximumVaults || !AppSettings.CanRecord(full))
            return false;

        // The new path goes first, so the list runs from newest to oldest; success also needs the
        // reloaded list to contain it, which catches a save that reported success without the
        // value reaching disk.
        return AppSettings.Save(settings, current with { AccountVaults = [full, .. current.AccountVaults] })
            && Vaults(home).Any(held => ChosenVault.Same(held, full));
    }

    /// <summary>Forget a vault — its account was removed, or the file is gone. True once it no longer is held.</summary>
    public static bool Release(string home, string vaultPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(vaultPath);
        var settings = QualeliaHome.SettingsPath(home);
        if (!AppSettings.TryLoad(settings, out var current))
            return false;

        // The given path is compared without being folded to its full form; Same alone decides
        // whether an entry matches.
        if (!current.AccountVaults.Any(held => ChosenVault.Same(held, vaultPath)))
            return true;                               // already forgotten — nothing to change

        // Unlike Hold, the result is the save's own report, with no read-back.
        return AppSettings.Save(settings, current with
        {
            AccountVaults = [.. current.AccountVaults.Where(held => !ChosenVault.Same(held, vaultPath))],
        });
    }
}
