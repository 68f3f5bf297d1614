/*
 * Finds the program that starts an assistant's command and runs it with a fixed list of leading
 * arguments. TryLocate builds the search folders, with the path entries first and then the
 * client's install folders with a leading "~/" expanded. It walks these folders one at a time and
 * hands the first match to a step for the current operating system. That step either accepts the
 * file as it stands or turns it into a runtime with the script as its prefix. Run later starts the
 * file with that prefix ahead of the caller's arguments, encoded as UTF-8 without a byte order
 * mark.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Qualelia.Core.Launch;
using Qualelia.Core.Processes;

namespace Qualelia.Core.Clients;

/// <summary>
/// A tool's own program, with the words that always come before its arguments.
/// </summary>
/// <param name="FileName">The file to start.</param>
/// <param name="Prefix">Words passed before the caller's arguments.</param>
public sealed partial record McpClientProgram(
    string FileName,
    IReadOnlyList<string> Prefix)
{
    /// <summary>
    /// A .cmd shim larger than 64 KiB (65,536 bytes) is not read, so ReadLauncher returns null and
    /// the shim is reported as a program that cannot be started.
    /// </summary>
    private const int _largestLauncher = 1024 * 64;

    // UTF-8 without a byte order mark.
    private static readonly Encoding _utf8 = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

    // The first line of a script that is run by Node.
    private static ReadOnlySpan<byte> EnvNode => "#!/usr/bin/env node"u8;

    /// <summary>Starts the tool's program with its prefix followed by the given arguments.</summary>
    public ProcessResult Run(IProcessRunner runner, IReadOnlyList<string> arguments, TimeSpan timeout)
    {
        ArgumentNullException.ThrowIfNull(runner);
        ArgumentNullException.ThrowIfNull(arguments);

        // The prefix goes first, so a Node runtime gets its script before the tool's own words:
        // with Prefix [cli.js] and arguments [mcp, list], the started line is node cli.js mcp
        // list.
        return runner.Run(FileName, [.. Prefix, .. arguments], null, _utf8, timeout);
    }

    /// <summary>
    /// Finds the program that runs the client's command on this machine.
    /// </summary>
    /// <remarks>
    /// The command is looked for folder by folder: first the folders on the path, then the
    /// client's install folders where the machine looks there. On Windows only a <c>.exe</c>
    /// or <c>.com</c> starts as it stands; an npm <c>.cmd</c> shim is read for its script,
    /// which is started directly or through Node. Elsewhere a command found outside the path
    /// that needs Node is handed to a <c>node</c> found beside it or in the search folders.
    /// </remarks>
    /// <returns>
    /// <see langword="true" /> with the program when one can be started; <see langword="false" />
    /// when the client names no command, none is found, or the one found cannot be started,
    /// in which case <paramref name="problem" /> says why.
    /// </returns>
    public static bool TryLocate(
        McpClient client,
        McpClientMachine machine,
        [NotNullWhen(true)] out McpClientProgram? program,
        out string? problem)
    {
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(machine);

        program = null;
        problem = null;

        // A client with no command gives false with problem left null, which tells it apart from a
        // command that was found but cannot be started.
        string? command = client.Executable;
        if (command is null)
        {
            return false;
        }
        // A slash, backslash or colon would let the name reach outside the searched folders, so
        // such a name, or an empty one, throws instead of being reported as a problem.
        if (command.Length == 0 || command.Any(static c => c is '/' or ':' or '\\'))
        {
            throw new ArgumentException("a tool's command is a bare name", nameof(client));
        }

        // inherited is how many folders came from the path, so a match at index i is off the path
        // when i >= inherited: with three path folders, a match at index 4 lies in an install
        // folder.
        var (folders, inherited) = Search(client, machine);
        for (int i = 0; i < folders.Count; i++)
        {
            // Each folder is resolved on its own so the loop knows which index matched.
            string? found = Resolve(command, [folders[i]], machine.PathExtensions);
            if (found is null)
            {
                continue;
            }

            // Only the first match is used; if it cannot be started, later folders are not tried.
            if (!OperatingSystem.IsWindows())
            {
                return TryStartElsewhere(found, offPath: i >= inherited, folders, out program, out problem);
            }

            return TryStartOnWindows(found, folders, machine.PathExtensions, out program, out problem);
        }

        return false;
    }

    // The folders a command is searched in: those on the path, then, where the machine
    // looks there, the client's install folders.
    internal static IReadOnlyList<string> SearchFolders(McpClient client, McpClientMachine machine)
        => Search(client, machine).Folders;

    // The file a command resolves to in the search folders, or null.
    internal static string? Find(string command, McpClient client, McpClientMachine machine)
        => Resolve(command, Search(client, machine).Folders, machine.PathExtensions);

    // The folders a command is searched in, with how many of them came from the path.
    private static (List<string> Folders, int InheritedCount) Search(McpClient client, McpClientMachine machine)
    {
        var folders = new List<string>();
        // A missing path variable yields no path folders, and empty segments such as the gap in
        // "a::b" are dropped.
        foreach (string folder in (machine.PathVariable ?? string.Empty)
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
        {
            Add(folders, folder);
        }
        // The count is taken before install folders are added, and Add drops duplicates, so an
        // install folder that is also on the path counts as a path folder.
        int inherited = folders.Count;

        if (machine.LooksInInstallFolders)
        {
            foreach (string folder in client.InstallFolders)
            {
                // Only a "~/" prefix is expanded; other entries, including a bare "~", go to Add
                // as they stand and are dropped there if they are not fully qualified.
                if (!folder.StartsWith("~/", StringComparison.Ordinal))
                {
                    Add(folders, folder);
                    continue;
                }

                string? home = machine.Home;
                if (home is not null)
                {
                    // folder[2..] drops the "~/" so "~/.local/bin" becomes home joined with
                    // ".local/bin"; with no home the entry is skipped.
                    Add(folders, Path.Combine(home, folder[2..]));
                }
            }
        }

        return (folders, inherited);
    }

    // Adds a fully qualified folder once, without a trailing separator. A relative folder,
    // or one that holds a path separator, is skipped.
    private static void Add(List<string> folders, string folder)
    {
        if (!Path.IsPathFullyQualified(folder) || folder.Contains(Path.PathSeparator, StringComparison.Ordinal))
        {
            return;
        }

        // Normalising and trimming the trailing separator makes "/usr/bin/" and "/usr/bin" the
        // same entry when compared with PathIdentity.Comparison.
        string full = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
        if (!folders.Any(known => string.Equals(known, full, PathIdentity.Comparison)))
        {
            folders.Add(full);
        }
    }

    // The first file the name resolves to, folder by folder, or null.
    private static string? Resolve(string name, IEnumerable<string> folders, string? pathExtensions)
    {
        foreach (string folder in folders)
        {
            // The second out value is discarded; only the resolved file matters here.
            if (!RunProgram.TryResolve(name, folder, folder, pathExtensions, out string? found, out string _))
            {
                continue;
            }

            return found;
        }

        return null;
    }

    // On Windows only a .exe or .com starts without cmd.exe. An npm .cmd shim is read for
    // the script it runs: a script that needs no Node is started itself, and one that does
    // is handed to the node.exe beside the shim, or else to the node found in the search
    // folders. Anything else is reported as a program that cannot be started.
    private static bool TryStartOnWindows(
        string found,
        IReadOnlyList<string> folders,
        string? pathExtensions,
        [NotNullWhen(true)] out McpClientProgram? program,
        out string? problem)
    {
        program = null;
        problem = null;

        if (StartsDirectly(found))
        {
            program = new McpClientProgram(found, []);
            return true;
        }

        // found was resolved inside a fully qualified folder, so it always has a directory.
        string folder = Path.GetDirectoryName(found)!;
        // If any link in this chain fails (not a .cmd, too large or unreadable, or not a
        // recognised npm shim), control falls through to the problem message.
        if (Path.GetExtension(found).Equals(".cmd", StringComparison.OrdinalIgnoreCase)
            && ReadLauncher(found) is { } launcher
            && NpmCmdShim.TryRead(launcher, out string script, out bool usesNode))
        {
            // The shim names its script relative to its own folder; GetFullPath resolves any ".."
            // in it.
            string scriptFile = Path.GetFullPath(Path.Combine(folder, script));
            if (File.Exists(scriptFile))
            {
                if (!usesNode)
                {
                    program = new McpClientProgram(scriptFile, []);
                    return true;
                }

                // The node.exe beside the shim comes before any in the search folders.
                string adjacent = Path.Combine(folder, "node.exe");
                string? runtime = File.Exists(adjacent) ? adjacent : Resolve("node", folders, pathExtensions);
                // The runtime must itself be a .exe or .com; a node found only as a .cmd shim
                // leaves the tool unstartable.
                if (runtime is not null && StartsDirectly(runtime))
                {
                    program = new McpClientProgram(runtime, [scriptFile]);
                    return true;
                }
            }
        }

        // Every case that falls through here, including a missing script or no usable node, gets
        // this same message.
        problem = $"found {found}, which qualelia cannot start without cmd.exe";
        return false;
    }

    // A command found on the path starts as it is, as does one that needs no Node. One
    // found in an install folder that needs Node is handed to a node beside it, or else
    // to one in the search folders.
    private static bool TryStartElsewhere(
        string found,
        bool offPath,
        IReadOnlyList<string> folders,
        [NotNullWhen(true)] out McpClientProgram? program,
        out string? problem)
    {
        program = null;
        problem = null;

        // NeedsNode is consulted only for matches outside the path; a match on the path is always
        // accepted as it stands.
        if (!offPath || !NeedsNode(found))
        {
            program = new McpClientProgram(found, []);
            return true;
        }

        string folder = Path.GetDirectoryName(found)!;
        // The matched file's own folder is searched before the others, and no extension list is
        // passed because this branch only runs off Windows.
        string? node = Resolve("node", [folder, .. folders], pathExtensions: null);
        if (node is not null)
        {
            program = new McpClientProgram(node, [found]);
            return true;
        }

        problem = $"found {found}, which needs Node, and qualelia found no node beside it or on PATH";
        return false;
    }

    // Whether the file is a script whose first line hands it to Node through env; an unreadable
    // file reads as one that does not.
    private static bool NeedsNode(string path)
    {
        try
        {
            using var file = File.OpenRead(path);
            Span<byte> start = stackalloc byte[EnvNode.Length + 1];
            int read = file.ReadAtLeast(start, start.Length, throwOnEndOfStream: false);
            return start[..read].StartsWith(EnvNode)
                && (read == EnvNode.Length || start[EnvNode.Length] is (byte)'\n' or (byte)'\r' or (byte)' ' or (byte)'\t');
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    // Whether Windows starts the file as it stands, without a shell.
    private static bool StartsDirectly(string path)
        => Path.GetExtension(path).Equals(".exe", StringComparison.OrdinalIgnoreCase)
            || Path.GetExtension(path).Equals(".com", StringComparison.OrdinalIgnoreCase);

    private static string? ReadLauncher(string path)
    {
        try
        {
            // The size is checked before reading; an IO or access error while checking or reading
            // gives null, so the shim is treated as unreadable.
            return new FileInfo(path).Length > _largestLauncher ? null : File.ReadAllText(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
