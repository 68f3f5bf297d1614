
namespace Qualelia.Core.Import;

/// <summary>
/// A .kdbx's outer header, readable without its key: file, format version, cipher and key
/// derivation function, plus the .key file found beside the source, if any.
/// </summary>
public sealed record KdbxProbe(
    string Path,
    string FileName,
    string Version,
    string Cipher,
    string Kdf,
    string? SiblingKeyfile)
{
    /// <summary>
    /// The key derivation parameters, when known.
    /// </summary>
    public VaultKeyDerivation? KeyDerivation { get; init; }
}
