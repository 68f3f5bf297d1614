/*
 * Decides whether a caller's executable path names one of qualelia's own binaries. A single static
 * instance is built from the server path beside this assembly, plus this process's own path when
 * it runs as that server. Holds first compares canonical paths, then falls back to matching length
 * and SHA-256. Known files' hashes are cached in a concurrent dictionary that all connections
 * share.
 */
namespace Qualelia.Core.Clients;

/// <summary>
/// Recognizes an executable as qualelia's own, by its path and then by its 64-character SHA-256.
/// <para>
/// A caller at one of the known paths (the MCP server beside this assembly, or this process itself
/// when it is that server, see <see cref="ForThisProcess"/>) is accepted on the path alone. Any other
/// file passes only when its length and hash match those of a known binary, which is how a copy under
/// another name is still recognized.
/// </para>
/// </summary>
internal sealed class QualeliaBinaries
{
    internal static QualeliaBinaries ForThisProcess { get; }

    static QualeliaBinaries()
    {
        // The second entry is null unless the running file's name equals the server executable
        // name. OfType<string> drops that null, and the constructor then drops any path that does
        // not exist.
        ForThisProcess = new(new[]
        {
            Path.Combine(AppContext.BaseDirectory, McpServerLocator.ExecutableName),
            Environment.ProcessPath is { } own && string.Equals(Path.GetFileName(own), McpServerLocator.ExecutableName, PathIdentity.Comparison) ? own : null
        }.OfType<string>());
    }

    private readonly IReadOnlyList<string> _known;

    // The file's length and last write together stand for its contents, which a file of unchanged
    // length does not on their own. A replacement under the same path read that way would carry the
    // replaced file's hash along with its answers, so nothing the same path names later could hold.
    private readonly System.Collections.Concurrent.ConcurrentDictionary<(string path, long length, DateTime written), string> _hashes = new();

    internal QualeliaBinaries(IEnumerable<string> known)
    {
        ArgumentNullException.ThrowIfNull(known);

        _known = known
            .Where(File.Exists)
            // Canonicalized so what reaches the pipe can be set against it case-blind on Windows.
            .Select(PathIdentity.Canonical)
            .Distinct(StringComparer.FromComparison(PathIdentity.Comparison))
            .ToList();
    }

    /// <summary>True for a file that is qualelia's, by path and then by hash.</summary>
    internal bool Holds(string executable)
    {
        ArgumentNullException.ThrowIfNull(executable);

        // With an empty known list, as when no candidate existed at construction, every caller is
        // refused. A missing file is refused before FileInfo.Length, which would throw for it.
        if (_known.Count is 0 || !File.Exists(executable))
        {
            return false;
        }

        var canonical = PathIdentity.Canonical(executable);
        if (_known.Any(known => string.Equals(known, canonical, PathIdentity.Comparison)))
        {
            return true;
        }

        // The hash of each known path is shared across the host's connections and keyed by the file's
        // length and last write (see KnownHashOf) rather than trusted as computed once.
        // `caller` stays null until a known binary of the same length turns up, so a file of any
        // other length is never hashed just to say no.

        var length = new FileInfo(canonical).Length;
        string? caller = null;

        // Example: known binaries of length 100 and 200, caller of length 200. The first is
        // skipped on length alone. The second hashes the caller once through ??= and compares the
        // hex ordinally; any further candidate reuses that hash.
        return _known.Any(known =>
            new FileInfo(known).Length == length &&
            string.Equals(KnownHashOf(known), caller ??= HashOf(canonical), StringComparison.Ordinal));
    }

    private string KnownHashOf(string path)
    {
        var file = new FileInfo(path);
        // A changed length or last write time gives a new key, so a rewritten known file is hashed
        // afresh instead of matching its earlier hash.
        return _hashes.GetOrAdd((path, file.Length, file.LastWriteTimeUtc), key => HashOf(key.path));
    }

    private static string HashOf(string path)
    {
        using var stream = File.OpenRead(path);
        // Convert.ToHexString returns uppercase hex on both sides of the comparison, so an ordinal
        // comparison of the 64-character strings is exact.
        return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(stream));
    }
}
