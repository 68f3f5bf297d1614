/*
 * Which names a shell hook may export into an interactive shell: a shell identifier, and none that
 * decides which program starts or how it loads (RunRequestRules), none the shell keeps for itself,
 * and none of qualelia's own variables.
 */
using Qualelia.Core.Approval;

namespace Qualelia.Core.Shell;

/// <summary>The names a shell export turns away.</summary>
public static class ShellExport
{
    private static readonly HashSet<string> _shellOwned = new(StringComparer.Ordinal)
    {
        "HOME", "SHELL", "USER", "PWD", "OLDPWD", "PS1", "PS2", "PS4", "CDPATH", "BASHOPTS",
    };

    /// <summary>Whether <paramref name="name"/> stays out of the shell, with why.</summary>
    public static bool IsRefused(string name, out string why)
    {
        why = name.Length == 0 || char.IsAsciiDigit(name[0]) || !name.All(c => char.IsAsciiLetterOrDigit(c) || c == '_')
                ? "is not a name a shell can export"
            : RunRequestRules.ChangesHowProgramsStart(name) ? "decides which program starts or how it loads"
            : _shellOwned.Contains(name) ? "belongs to the shell"
            : name.StartsWith("QUALELIA_", StringComparison.Ordinal) ? "is qualelia's own"
            : string.Empty;
        return why.Length > 0;
    }
}
