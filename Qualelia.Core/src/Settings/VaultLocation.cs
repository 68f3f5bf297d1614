/*
 * Picks the vault a command works on: the one named with --vault, else QUALELIA_VAULT, else the
 * choice saved in app.toml, the first that is set, folded to its full path.
 */
using System.Diagnostics.CodeAnalysis;

namespace Qualelia.Core.Settings;

/// <summary>Which vault the flag, the variable or the saved choice names.</summary>
public static class VaultLocation
{
    /// <summary>The vault's full path; false with why when none is set or the one set is no path.</summary>
    public static bool TryResolve(
        string? named, string? variable, string? chosen, [NotNullWhen(true)] out string? path, out string problem)
    {
        var text = !string.IsNullOrEmpty(named) ? named : !string.IsNullOrEmpty(variable) ? variable : chosen;
        path = string.IsNullOrEmpty(text) ? null : ChosenVault.FullPath(text);
        problem = path is not null ? string.Empty
            : string.IsNullOrEmpty(text) ? "no vault is chosen" : text + " is not a path";
        return path is not null;
    }
}
