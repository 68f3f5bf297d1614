/*
 * The process at the other end of a pipe connection and the chain of processes that started it,
 * read once when the connection arrives. The chain runs from the peer up to the first process
 * that cannot be read or to the system's root; the ancestors are the executables above the peer.
 */
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Qualelia.Core.Ipc;

/// <summary>Who is at the other end of a connection, and what started it.</summary>
public sealed class PeerLineage
{
    /// <summary>How far up the tree the chain is followed.</summary>
    private const int Depth = 32;

    /// <summary>The programs that run a script named on their command line.</summary>
    public static IReadOnlySet<string> ScriptHosts { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "node", "nodejs", "bun", "deno", "python", "python3", "ruby", "perl", "pwsh", "powershell", "java",
    };

    private PeerLineage(IReadOnlyList<ProcessFacts> chain, bool isQualelia, string? parentScript)
    {
        Chain = chain;
        IsQualelia = isQualelia;
        ParentScript = parentScript;
        Ancestors = chain.Skip(1).Select(static process => process.Path).OfType<string>().ToList();
    }

    /// <summary>The peer first, then its parent, its parent's parent and so on.</summary>
    public IReadOnlyList<ProcessFacts> Chain { get; }

    /// <summary>The peer's executable, or null when it could not be read.</summary>
    public string? Executable => Chain.Count > 0 ? Chain[0].Path : null;

    /// <summary>The executables of the peer's ancestors, nearest first.</summary>
    public IReadOnlyList<string> Ancestors { get; }

    /// <summary>Whether the peer is qualelia's own binary.</summary>
    public bool IsQualelia { get; }

    /// <summary>The script the peer's parent runs, when the parent is a script host.</summary>
    public string? ParentScript { get; }

    /// <summary>A program's name from its path: the last segment without its extension.</summary>
    public static string ProgramName(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        var name = path[(path.LastIndexOfAny(['/', '\\']) + 1)..];
        return name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? name[..^4] : name;
    }

    /// <summary>The lineage of <paramref name="pid"/>; <paramref name="isQualelia"/> judges the peer's executable.</summary>
    internal static PeerLineage Of(int pid, IProcessTree tree, Func<string, bool> isQualelia)
    {
        var chain = new List<ProcessFacts>();
        for (var at = pid; at > 0 && chain.Count < Depth && tree.Of(at) is { } facts; at = facts.Parent)
        {
            chain.Add(facts);
        }

        var executable = chain.Count > 0 ? chain[0].Path : null;
        string? script = null;
        if (chain.Count > 1 && chain[1].Path is { } host && ScriptHosts.Contains(ProgramName(host)))
        {
            // The first argument that is not an option is the script the host runs.
            script = SystemProcessTree.CommandLineOf(chain[1].Pid).Skip(1).FirstOrDefault(static argument => !argument.StartsWith('-'));
        }

        return new PeerLineage(chain, executable is not null && isQualelia(executable), script);
    }

    /// <summary>The process id at the other end of a Unix socket, or null where it cannot be read.</summary>
    internal static int? PeerOf(SafeHandle socket)
    {
        if (!OperatingSystem.IsLinux())
        {
            return null;
        }

        // struct ucred { pid_t pid; uid_t uid; gid_t gid; } through SO_PEERCRED.
        Span<int> credentials = stackalloc int[3];
        var length = sizeof(int) * 3;
        unsafe
        {
            fixed (int* buffer = credentials)
            {
                return getsockopt((int)socket.DangerousGetHandle(), SolSocket, SoPeerCred, buffer, ref length) == 0 && credentials[0] > 0
                    ? credentials[0]
                    : null;
            }
        }
    }

    private const int SolSocket = 1;
    private const int SoPeerCred = 17;

    [DllImport("libc", SetLastError = true)]
    private static extern unsafe int getsockopt(int socket, int level, int option, int* value, ref int length);
}

/// <summary>The lineage of the connection the current request came in on.</summary>
public static class PipeCaller
{
    private static readonly AsyncLocal<PeerLineage?> _lineage = new();

    /// <summary>Null outside a connection, and where the peer could not be read.</summary>
    public static PeerLineage? Lineage
    {
        get => _lineage.Value;
        internal set => _lineage.Value = value;
    }
}
