/*
 * Keeps the recent-vaults file and the settings file consistent when a vault path is dropped or
 * renamed. Each method first updates the recent list through RecentVaults, then loads the settings
 * with TryLoad and edits both Vault and AccountVaults, writing each file only when its contents
 * change. Because the recent list is handled before the settings are loaded, an unreadable
 * settings file returns false after the recent file may already have been saved. All matching goes
 * through ChosenVault.Same.
 */
using Qualelia.Core.Audit;
using Qualelia.Core.Recent;

namespace Qualelia.Core.Settings;

/// <summary>
/// A vault the machine stops holding, or one that moved. Two lists hold these paths: <see cref="RecentVaults"/>
/// and Qualelia's own settings file (<see cref="AppSettings.Vault"/>, <see cref="AppSettings.AccountVaults"/>);
/// forgetting and moving a vault change both together.
/// </summary>
public static class RememberedVaults
{
    /// <summary>Forget a vault from both lists — the recent one and each account's path; true once done.</summary>
    /// <remarks>
    /// When the forgotten vault is the chosen one, the first surviving vault that still exists on disk
    /// takes its place.
    /// </remarks>
    public static bool Forget(string home, string vaultPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(vaultPath);
        var recent = QualeliaHome.RecentPath(home);
        var held = RecentVaults.Load(recent);
        var remaining = RecentVaults.Forget(held, vaultPath);
        // When nothing was removed, judged by count alone, recentForgot is true without writing
        // the recent file.
        var recentForgot = remaining.Count == held.Count || RecentVaults.Save(recent, remaining);

        var settings = QualeliaHome.SettingsPath(home);
        if (!AppSettings.TryLoad(settings, out var current))
            return false;
        // This list holds the account paths that survive, the ones Same does not match to
        // vaultPath; when the forgotten vault was the chosen one, the replacement is searched in
        // surviving recent entries first, then these accounts.
        var survivingAccountPaths = current.AccountVaults.Where(path => !ChosenVault.Same(path, vaultPath)).ToList();
        // The replacement is the first survivor still on disk, not null while one survives.
        var replacement = ChosenVault.Same(current.Vault, vaultPath)
            ? remaining.Select(vault => vault.Path).Concat(survivingAccountPaths).FirstOrDefault(File.Exists)
            : current.Vault;
        // The string comparison is ordinal. For example, forgetting a path held only in the recent
        // list leaves both count and Vault unchanged, so only the recent result is returned. If no
        // survivor exists on disk, replacement is null and the chosen vault is cleared.
        if (survivingAccountPaths.Count == current.AccountVaults.Count && replacement == current.Vault)
            return recentForgot;                       // nothing changed for the settings file — no settings write at all
        // The settings save is attempted even when the recent write failed, and true needs both to
        // succeed.
        return AppSettings.Save(settings, current with
        {
            AccountVaults = survivingAccountPaths,
            Vault = replacement,
        }) && recentForgot;
    }

    /// <summary>
    /// Replace a vault's old path with its new one in both lists; true once both are done.
    /// </summary>
    public static bool Relocate(string home, string from, string to)
    {
        ArgumentException.ThrowIfNullOrEmpty(from);
        ArgumentException.ThrowIfNullOrEmpty(to);
        // Only the destination is folded to its full form; the old path is matched as given
        // through Same.
        var full = Path.GetFullPath(to);
        var recent = QualeliaHome.RecentPath(home);
        var list = RecentVaults.Load(recent);
        // When the recent list already holds the new path, entries for the old path are dropped
        // rather than renamed, so the existing destination entry stays and no second copy is
        // added.
        var listsBoth = list.Any(vault => ChosenVault.Same(vault.Path, full));
        IReadOnlyList<RecentVault> moved = list
            .Where(vault => !listsBoth || !ChosenVault.Same(vault.Path, from))                     // already holds the new address — nothing to replace
            .Select(vault => ChosenVault.Same(vault.Path, from) ? vault with { Path = full } : vault)
            .ToList();                                 // a materialised snapshot, not the running query
        // The recent file is written only when it listed the old path; otherwise listReplaced is
        // true and nothing is written.
        var listsFrom = list.Any(vault => ChosenVault.Same(vault.Path, from));
        var listReplaced = !listsFrom || RecentVaults.Save(recent, moved);

        var settings = QualeliaHome.SettingsPath(home);
        if (!AppSettings.TryLoad(settings, out var current))
            return false;
        // Accounts follow the same rule: if the destination is already held, the old entry is
        // removed; otherwise it is renamed in place and keeps its position.
        var holdsBoth = current.AccountVaults.Any(path => ChosenVault.Same(path, full));
        IReadOnlyList<string> updated = current.AccountVaults
            .Where(path => !holdsBoth || !ChosenVault.Same(path, from))
            .Select(path => ChosenVault.Same(path, from) ? full : path)
            .ToList();                                 // a materialised copy the settings write owns
        // The chosen vault moves only when it matched the old path.
        var updatedVault = ChosenVault.Same(current.Vault, from) ? full : current.Vault;
        // Skip the save when nothing changed: the writer rewrites the whole file on every save.
        if (updated.SequenceEqual(current.AccountVaults, StringComparer.Ordinal) && updatedVault == current.Vault)
            return listReplaced;
        // Reaching this line means an account entry or the chosen vault changed; the save runs
        // whatever listReplaced is, and both must succeed for true.
        return AppSettings.Save(settings, current with { AccountVaults = updated, Vault = updatedVault }) && listReplaced;
    }
}
