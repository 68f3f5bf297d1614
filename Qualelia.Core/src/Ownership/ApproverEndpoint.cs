/*
 * Where a vault's approver pipe is: the name given on the command line, else QUALELIA_APPROVER,
 * else one derived from the vault's identity key, so each vault of each home has its own. Off
 * Windows a pipe is a Unix socket: a bare name lives in the temporary folder as CoreFxPipe_<name>,
 * an absolute name is the socket's own path, and either must fit the 107 bytes a socket path takes.
 */
using System.Text;

namespace Qualelia.Core.Ownership;

/// <summary>Names of approver pipes.</summary>
public static class ApproverEndpoint
{
    /// <summary>The prefix of every derived pipe name.</summary>
    public const string Prefix = "qualelia-";

    /// <summary>The environment variable that points agents and terminals at another pipe.</summary>
    public const string Variable = "QUALELIA_APPROVER";

    /// <summary>The longest socket path a Unix socket takes, in bytes.</summary>
    private const int SocketPathBytes = 107;

    /// <summary>The pipe for <paramref name="vault"/>: <paramref name="chosen"/>, else <paramref name="given"/>, else the vault's own.</summary>
    public static string Resolve(string? chosen, string? given, VaultIdentity vault)
    {
        ArgumentNullException.ThrowIfNull(vault);
        return !string.IsNullOrEmpty(chosen) ? chosen : !string.IsNullOrEmpty(given) ? given : Prefix + vault.Key;
    }

    /// <summary>Whether <paramref name="name"/> is a pipe name qualelia connects to; <paramref name="rejected"/> says why not.</summary>
    public static bool IsValidName(string name, out string rejected)
    {
        if (string.IsNullOrEmpty(name))
        {
            rejected = "it is empty";
            return false;
        }

        if (name.Any(char.IsControl))
        {
            rejected = "it holds a control character";
            return false;
        }

        if (!Path.IsPathRooted(name) && !name.All(static c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_' or '.'))
        {
            rejected = "a bare pipe name is letters, digits, '-', '_' and '.'; a socket is named by its absolute path";
            return false;
        }

        rejected = string.Empty;
        return true;
    }

    /// <summary>Why the socket behind <paramref name="pipe"/> cannot be used, or null when it can (always null on Windows).</summary>
    public static string? SocketPathProblem(string pipe)
    {
        ArgumentNullException.ThrowIfNull(pipe);
        if (OperatingSystem.IsWindows())
        {
            return null;
        }

        var path = SocketPath(pipe);
        if (Encoding.UTF8.GetByteCount(path) > SocketPathBytes)
        {
            return $"its socket path {path} is longer than the {SocketPathBytes} bytes a Unix socket takes; set TMPDIR to a shorter folder";
        }

        return Directory.Exists(Path.GetDirectoryName(path)) ? null : $"the folder of its socket path {path} does not exist";
    }

    /// <summary>The socket file a pipe name stands for off Windows.</summary>
    public static string SocketPath(string pipe) =>
        Path.IsPathRooted(pipe) ? pipe : Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipe);
}
