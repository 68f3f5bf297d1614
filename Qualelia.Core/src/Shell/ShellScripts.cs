/*
 * The one line a person adds to a shell's startup file so the shell asks qualelia for its project's
 * environment on each prompt (`qualelia hook <shell>`, the name the shell-load record gives), and
 * which startup file that is for each shell.
 */
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Shell;

/// <summary>The hook's install line and startup file, per shell.</summary>
public static class ShellScripts
{
    /// <summary>The line that installs the hook in <paramref name="shell"/>; bash's for an unknown one.</summary>
    public static string InstallLine(ShellKind shell) => shell switch
    {
        ShellKind.Fish => "qualelia hook fish | source",
        ShellKind.PowerShell => "qualelia hook powershell | Out-String | Invoke-Expression",
        ShellKind.Zsh => "eval \"$(qualelia hook zsh)\"",
        _ => "eval \"$(qualelia hook bash)\"",
    };

    /// <summary>The startup file the install line goes into.</summary>
    public static string RcFile(ShellKind shell) => shell switch
    {
        ShellKind.Fish => "~/.config/fish/config.fish",
        ShellKind.PowerShell => "$PROFILE",
        ShellKind.Zsh => "~/.zshrc",
        _ => "~/.bashrc",
    };
}
