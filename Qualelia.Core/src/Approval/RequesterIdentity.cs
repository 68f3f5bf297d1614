/*
 * Builds the requester line a consent prompt shows from the caller's process lineage and the name
 * the agent gave. Of counts an identity as verified only when the lineage is qualelia's own and
 * its first ancestor is a program, folder, bundle or package that the catalog's client for the
 * label starts. Runs and RunsPackage do that matching. Only a verified identity gets an app, which
 * AppOf finds by walking the ancestors past shells and script hosts. Process is filled from the
 * lineage whether or not the identity is verified, so an unverified prompt can still show what is
 * asking.
 */
using Qualelia.Core.Clients;
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Approval;

/// <summary>Who is asking for a run, as far as qualelia can verify.</summary>
/// <remarks>
/// <para>
/// The requester line every consent prompt leads with. Written once, here, because an identity
/// that reads differently in the dialog and the history is one that gets misjudged, and a line the
/// human can forge by naming themselves is worse than no line at all.
/// </para>
/// <para>
/// <see cref="Agent"/> is what the caller said about itself. <see cref="App"/> is what qualelia
/// asked the operating system, <em>and it is never what the caller said</em>. An agent can claim
/// any name, and a display that trusted the claim would be one a pasted string could spend — which
/// is the exact failure a consent prompt exists to prevent. <see cref="Verified"/> is our say-so
/// that the two agree; when it is false the request still gets asked about, it just says, in so
/// many words, that the name is all the caller goes on.
/// </para>
/// </remarks>
/// <param name="Agent">What the caller reported as itself — a transport name, in plain words.</param>
/// <param name="App">Where the request comes from by our own account. Absent when we can't say.</param>
/// <param name="Verified">
/// Whether <see cref="App"/> is vouched for by qualelia rather than reported by the caller.
/// </param>
public sealed record RequesterIdentity(string Agent, string? App, bool Verified)
{
    /// <summary>Programs at the root of a process tree.</summary>
    /// <remarks>
    /// Reaching one of these before any app means there is no app to name.
    /// </remarks>
    private static readonly HashSet<string> _roots = new(StringComparer.OrdinalIgnoreCase)
    {
        "launchd", "systemd", "init", "explorer", "sshd", "services", "wininit",
    };

    /// <summary>
    /// Programs looked past on the way to the app that started the client.
    /// </summary>
    /// <remarks>
    /// Shells, consoles and script hosts sit between an app and the client it started, and never
    /// name the app themselves.
    /// </remarks>
    private static readonly HashSet<string> _passedThrough = new(StringComparer.OrdinalIgnoreCase)
    {
        // Shells and consoles.
        "sh", "bash", "zsh", "fish", "dash", "ksh", "tcsh", "csh", "nu", "login", "su",
        "sudo", "doas", "env", "cmd", "powershell", "pwsh", "conhost", "openconsole", "wsl",
        "wslhost", "tmux", "screen",

        // Script hosts and the helpers that run them.
        "node", "bun", "deno", "python", "python3", "npx", "npm", "ptyxis-agent",
    };

    /// <summary>What a program is called, where that is not its file name.</summary>
    /// <remarks>
    /// A program not listed here is shown by its file name.
    /// </remarks>
    private static readonly Dictionary<string, string> _appNames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["windowsterminal"] = "Windows Terminal",
        ["gnome-terminal-server"] = "GNOME Terminal",
        ["konsole"] = "Konsole",
        ["ptyxis"] = "Ptyxis",
        ["xfce4-terminal"] = "Xfce Terminal",
        ["wezterm-gui"] = "WezTerm",
        ["alacritty"] = "Alacritty",
        ["code"] = "VS Code",
        ["cursor"] = "Cursor",
        ["claude"] = "Claude",
    };

    /// <summary>The longest an app's name will be kept, to one line.</summary>
    private const int _maximumAppLength = 40;

    /// <summary>Whether <paramref name="executable"/> is something the named client starts.</summary>
    /// <remarks>
    /// Matched by the program's name, by a folder the client keeps its programs in, or by the
    /// macOS bundle it ships as.
    /// </remarks>
    internal static bool Runs(McpClient client, string executable)
    {
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(executable);

        // Turning backslashes into slashes lets one set of "/" patterns match Windows and Unix
        // paths alike: "C:\Tools\code.exe" becomes "C:/Tools/code.exe".
        var path = executable.Replace('\\', '/');
        string name = PeerLineage.ProgramName(path);

        // A trailing '*' makes a program entry a prefix, so "code*" matches the name
        // "code-insiders" while a plain "code" does not. Every other entry must equal the name,
        // ignoring case.
        bool named = client.Programs.Any(
            program => program.EndsWith('*')
                ? name.StartsWith(program[..^1], StringComparison.OrdinalIgnoreCase)
                : string.Equals(name, program, StringComparison.OrdinalIgnoreCase));

        // A folder may appear anywhere in the normalised path, not only as its direct parent.
        bool inFolder = client.ProgramFolders.Any(folder => path.Contains(folder, PathIdentity.Comparison));

        // A macOS bundle is recognised by its folder anywhere in the path.
        string? mac = client.MacApp;
        // The slashes on both sides make the bundle a whole path segment. With MacApp "Foo.app",
        // "/Applications/Foo.app/Contents/MacOS/foo" matches, but "/Applications/MyFoo.app/..."
        // does not.
        bool inBundle = mac is not null && path.Contains("/" + mac + "/", PathIdentity.Comparison);

        // Any one of the three matches is enough.
        return named || inFolder || inBundle;
    }

    /// <summary>Whether <paramref name="script"/>, run as <paramref name="host"/>, is a package the client reads from.</summary>
    internal static bool RunsPackage(McpClient client, string host, string? script)
    {
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(host);

        // A null script is never a package. Otherwise the host's program name must be a known
        // script host, and the script path must contain "/node_modules/<package>/". For example,
        // package "foo" matches "C:\proj\node_modules\foo\dist\index.js" once it is normalised.
        return script is not null &&
            PeerLineage.ScriptHosts.Contains(PeerLineage.ProgramName(host)) &&
            client.Packages.Any(package =>
                script.Replace('\\', '/').Contains("/node_modules/" + package + "/", PathIdentity.Comparison));
    }

    /// <summary>A small indicator: where the identity can be traced to, not what any glyph means about it.</summary>
    public string Verification => Verified ? "Verified" : "Not verified";

    /// <summary>One line in plain words: what qualelia could check, and what it could only take on trust.</summary>
    public string Explanation => Verified
        ? App is null
            ? "Checked by qualelia: the program asking is " + Agent + "."
            : $"Checked by qualelia: the program asking is {Agent}, run from {App}."
        : "qualelia could not check that " + Agent + " is asking. The name is the agent's own claim.";

    /// <summary>
    /// The program that is asking, and what started it, when the lineage names it.
    /// </summary>
    /// <remarks>
    /// Set where the identity is built and never reassigned.
    /// </remarks>
    public string? Process { get; init; }

    /// <summary>The identity for a request taken off the agent's MCP pipe, by what that client can be started by.</summary>
    internal static RequesterIdentity Current(string agent, string label) => Of(PipeCaller.Lineage, agent, label);

    /// <summary>Who started the program this is running in — what a client's own program ran, not the client.</summary>
    /// <remarks>
    /// No client to check the name against here; <em>Verified</em> says only whether the lineage
    /// is qualelia's own.
    /// </remarks>
    internal static RequesterIdentity CurrentRunner(string agent)
    {
        // The lineage is read once, so the null check and both uses below act on one value.
        var lineage = PipeCaller.Lineage;
        // Without a lineage nothing can be checked, so there is no app, the identity is not
        // verified and Process stays null.
        if (lineage is null)
        {
            return new RequesterIdentity(agent, null, Verified: false);
        }

        // Verified is simply IsQualelia here, because no client is checked. The app is named only
        // for qualelia's own lineage, and Process is set either way.
        return new RequesterIdentity(agent, lineage.IsQualelia ? AppOf(lineage.Ancestors) : null, lineage.IsQualelia)
        {
            Process = ProcessOf(lineage),
        };
    }

    /// <summary>The identity for a request, given its lineage and the agent the client named.</summary>
    /// <remarks>
    /// The requester line is the program the agent's own tree is asking through, taken from the
    /// operating system — nothing the agent sent, and nothing the agent pasted under a name.
    /// </remarks>
    internal static RequesterIdentity Of(PeerLineage? lineage, string agent, string? label)
    {
        ArgumentNullException.ThrowIfNull(agent);

        // Every condition must hold, in order: a lineage that is qualelia's own, at least one
        // ancestor (the first is taken as the client's program), a label found in the catalog, and
        // then either the client runs that program or it is a script host running one of the
        // client's packages. Short-circuiting means client and known are used only after they are
        // bound.
        bool recognised = lineage is not null && lineage.IsQualelia && lineage.Ancestors is [var client, ..] &&
            label is not null &&
            McpClientCatalog.Find(label) is { } known &&
            (Runs(known, client) || RunsPackage(known, client, lineage.ParentScript));

        // A true recognised implies a non-null lineage, which the null-forgiving operator relies
        // on. App and Verified both follow recognised, so this method never returns an app without
        // verification.
        return new RequesterIdentity(agent, recognised ? AppOf(lineage!.Ancestors) : null, recognised)
        {
            Process = lineage is null ? null : ProcessOf(lineage),
        };
    }

    /// <summary>What is actually asking: the program, and what that program had started it.</summary>
    /// <remarks>
    /// Absent when the lineage has no executable. Sanitized for display.
    /// </remarks>
    private static string? ProcessOf(PeerLineage lineage) =>
        lineage.Executable is null
            ? null
            : DisplayTextSanitizer.Sanitize(
                lineage.Ancestors is [var parent, ..] ? lineage.Executable + ", started by " + parent : lineage.Executable,
                DisplayTextSanitizer.MaximumLength).Text;

    /// <summary>
    /// What to call the program asking: the one outside every script the client used to run.
    /// </summary>
    /// <remarks>
    /// A macOS <c>.app</c> bundle anywhere in the lineage names the app. Otherwise the first
    /// ancestor past the client that is not a shell, console or script host does, unless a root of
    /// the process tree comes first.
    /// </remarks>
    internal static string? AppOf(IReadOnlyList<string> ancestors)
    {
        ArgumentNullException.ThrowIfNull(ancestors);

        // The first pass covers every ancestor, the client included, so a bundle anywhere wins
        // over the name-based walk below.
        foreach (string ancestor in ancestors)
        {
            string normalised = ancestor.Replace('\\', '/');
            int app = normalised.IndexOf(".app/", StringComparison.Ordinal);
            // Requiring an index above zero leaves at least one character before ".app/" to form a
            // name.
            if (app > 0)
            {
                // For "/Applications/Foo.app/Contents/MacOS/foo", the slice up to ".app/" is
                // "/Applications/Foo". The last '/' before that point is the one in front of
                // "Foo", so "Foo" is kept. With no slash, LastIndexOf gives -1 and the whole
                // prefix is kept.
                return Shown(normalised[..app][(normalised.LastIndexOf('/', app) + 1)..]);
            }
        }

        // The first ancestor is the client's own program, so the walk starts at whatever started
        // it.
        foreach (string ancestor in ancestors.Skip(1))
        {
            string name = PeerLineage.ProgramName(ancestor.Replace('\\', '/'));

            // Reaching a root before any app ends the search with no app, rather than naming
            // something like "systemd".
            if (_roots.Contains(name))
            {
                return null;
            }

            if (!_passedThrough.Contains(name))
            {
                // A listed program gets its display name, so "gnome-terminal-server" shows as
                // "GNOME Terminal". Any other program shows by its program name.
                return Shown(_appNames.GetValueOrDefault(name, name));
            }
        }

        // Only shells, consoles and script hosts were found past the client, or there was nothing
        // past it at all.
        return null;
    }

    /// <summary>The name part shown, bounded to one line.</summary>
    private static string? Shown(string name)
    {
        // The name is cut to at most 40 characters, one line, before it is shown.
        string? sanitized = EntryNameSanitizer.Sanitize(name, _maximumAppLength).Text;

        // A name the sanitiser leaves nothing of is no name.
        return sanitized is { Length: > 0 } ? sanitized : null;
    }
}
