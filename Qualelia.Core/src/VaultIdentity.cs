/*
 * Names one vault as one home sees it: the vault's full path and a short key derived from the
 * home and that path, used wherever a vault needs a stable name (pipe endpoints, per-vault files,
 * audit checkpoints). The same file reached from two homes gets two keys.
 */
using System.Security.Cryptography;
using System.Text;

namespace Qualelia.Core;

/// <summary>A vault as one qualelia home knows it.</summary>
/// <param name="Path">The vault file's full path.</param>
/// <param name="Key">A short lowercase hex name for this home and vault.</param>
public sealed record VaultIdentity(string Path, string Key)
{
    /// <summary>The identity of <paramref name="vaultPath"/> under <paramref name="home"/>.</summary>
    public static VaultIdentity Of(string home, string vaultPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(home);
        ArgumentException.ThrowIfNullOrEmpty(vaultPath);
        var path = System.IO.Path.GetFullPath(vaultPath);
        // Case counts on Linux only, so two spellings of one Windows or macOS path share a key.
        var keyed = OperatingSystem.IsLinux() ? path : path.ToUpperInvariant();
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(System.IO.Path.GetFullPath(home) + "\n" + keyed));
        return new VaultIdentity(path, Convert.ToHexStringLower(hash, 0, 8));
    }
}
