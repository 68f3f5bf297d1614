/*
 * Turns a shell-load prompt into fixed text and flags for an approval dialog, and picks which
 * shell's hook install line and startup file to show. Every view model property is set once in the
 * constructor, and DenyByDefault drives both the warning wording and whether Return answers the
 * prompt. ShellHookLine resolves a ShellKind from the platform and shell path, then passes it to
 * ShellScripts.
 */
using System.Runtime.InteropServices;

using Qualelia.Core.Approval;
using Qualelia.Core.Ipc;
using Qualelia.Core.Shell;

namespace Qualelia.App.ViewModels;

/// <summary>
/// Asks whether a project stage may be loaded into a terminal, showing the
/// keys, where they come from, the folder and the shell.
/// </summary>
internal sealed class ShellApprovalViewModel : PromptViewModel
{
    internal ShellApprovalViewModel(ShellLoadPrompt prompt)
        : base(prompt?.Identity)
    {
        // The base call uses prompt?.Identity, so a null prompt reaches this check and throws
        // ArgumentNullException instead of failing earlier.
        ArgumentNullException.ThrowIfNull(prompt);
        this.Project = prompt.Project;
        this.Stage = prompt.Stage;
        this.Values = RunApprovalViewModel.CountOfValues(prompt.Keys.Count);
        List<EnvApprovalKey> keys = [];
        // Keys and entries are paired by index; with three keys and two entries, the third key
        // gets an empty source.
        keys.AddRange(prompt.Keys.Select((key, i) => new EnvApprovalKey(key, i < prompt.Entries.Count ? prompt.Entries[i] : string.Empty)));
        this.Keys = keys.AsReadOnly();
        // Ordinal Distinct lists each source once, in first-seen order.
        this.Entries = string.Join(", ", prompt.Entries.Distinct(StringComparer.Ordinal));
        this.FileLines = string.Join(Environment.NewLine, prompt.FileLines);
        this.Directory = prompt.Directory;
        // The app name is appended only when present, giving "bash" or "bash in " followed by the
        // app.
        this.Shell = prompt.App is null ? prompt.Shell : prompt.Shell + " in " + prompt.App;
        this.DenyByDefault = prompt.DenyByDefault;
        this.Scrubbed = prompt.DirectoryWasAltered ? "Characters that cannot be shown were scrubbed from the folder." : string.Empty;
        this.Warning = this.DenyByDefault
            ? prompt.App + " can run agents in its terminal. Allow only if you opened this terminal yourself."
            : "Allow only a terminal you opened yourself.";
    }

    protected override string Asks
        => "Load " + this.Project + " " + this.Stage + " into this terminal?";

    internal string Project { get; }

    internal string Stage { get; }

    internal string Values { get; }

    internal IReadOnlyList<EnvApprovalKey> Keys { get; }

    internal bool HasNoKeys => this.Keys.Count == 0;

    internal string Entries { get; }

    internal string FileLines { get; }

    internal string Directory { get; }

    internal string Shell { get; }

    internal bool DenyByDefault { get; }

    /// <summary>
    /// Under deny-by-default, Return never allows, and AllowKey shows no key hint to match.
    /// </summary>
    internal override bool AnswersReturn => !this.DenyByDefault && base.AnswersReturn;

    internal string AllowKey => this.DenyByDefault ? string.Empty : "↩";

    internal string Scrubbed { get; }

    internal string Consequence
        => "This terminal gets " + this.Values + " now, and again each time it enters the folder, until qualelia locks.";

    internal string Warning { get; }
}

/// <summary>What a terminal would be changed with to get the hook.</summary>
internal static class ShellHookLine
{
    /// <summary>The shell the hook lines would modify on this system.</summary>
    internal static ShellKind Current(string shell, bool windows)
    {
        if (windows)
        {
            return ShellKind.PowerShell;
        }
        // Matches only the file name, so "/bin/zsh" gives Zsh; a null or unrecognised shell falls
        // back to Zsh on macOS and Bash elsewhere.
        return Path.GetFileName(shell ?? string.Empty) switch
        {
            "zsh" => ShellKind.Zsh,
            "bash" => ShellKind.Bash,
            "fish" => ShellKind.Fish,
            "pwsh" => ShellKind.PowerShell,
            _ => OperatingSystem.IsMacOS() ? ShellKind.Zsh : ShellKind.Bash,
        };
    }

    /// <summary>The line that installs the hook for the shell.</summary>
    internal static string For(ShellKind shell)
        => ShellScripts.InstallLine(shell);

    /// <summary>The shell's startup file the hook goes into.</summary>
    internal static string File(ShellKind shell)
        => ShellScripts.RcFile(shell);
}
