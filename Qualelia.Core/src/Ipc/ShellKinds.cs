/*
 * Converts shell kinds to and from lowercase wire names and matches a running program name against
 * a kind. Wire and Parse round-trip the four known shells, and anything else maps to "unknown" or
 * ShellKind.Unknown. RunsAs ignores case and accepts both pwsh and powershell for PowerShell.
 */
namespace Qualelia.Core.Ipc;

/// <summary>Wire names for the supported shells and how each one shows up as a running program.</summary>
public static class ShellKinds
{
    /// <summary>
    /// Unknown and any unlisted value give "unknown", which Parse maps back to Unknown.
    /// </summary>
    public static string Wire(this ShellKind kind) => kind switch
    {
        ShellKind.Zsh => "zsh",
        ShellKind.Bash => "bash",
        ShellKind.Fish => "fish",
        ShellKind.PowerShell => "powershell",
        _ => "unknown",
    };

    /// <summary>
    /// Matching is exact and case-sensitive, so "Bash" parses to ShellKind.Unknown, unlike RunsAs.
    /// </summary>
    public static ShellKind Parse(string word) => word switch
    {
        "zsh" => ShellKind.Zsh,
        "bash" => ShellKind.Bash,
        "fish" => ShellKind.Fish,
        "powershell" => ShellKind.PowerShell,
        _ => ShellKind.Unknown,
    };

    /// <summary>Whether a process with this program name is a shell of this kind.</summary>
    public static bool RunsAs(this ShellKind kind, string program) => kind switch
    {
        ShellKind.Zsh => string.Equals(program, "zsh", StringComparison.OrdinalIgnoreCase),
        ShellKind.Bash => string.Equals(program, "bash", StringComparison.OrdinalIgnoreCase),
        ShellKind.Fish => string.Equals(program, "fish", StringComparison.OrdinalIgnoreCase),
        ShellKind.PowerShell => string.Equals(program, "pwsh", StringComparison.OrdinalIgnoreCase)
                                || string.Equals(program, "powershell", StringComparison.OrdinalIgnoreCase),
        _ => false,
    };
}
