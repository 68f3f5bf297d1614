/*
 * Reads the embedded gzip list of common passwords, inflates it fully into memory, and returns the
 * bytes only after their SHA-256 hash, written as lowercase hex, matches the pinned Digest. A
 * missing resource and a digest mismatch both throw InvalidOperationException, so callers see a
 * single kind of failure.
 */
using System.IO.Compression;
using System.Security.Cryptography;

namespace Qualelia.Core.Recommendations;

/// <summary>
/// Loads the 10,001 most common passwords, checking the data first.
/// </summary>
/// <remarks>
/// One place sets what the list is, how it is stored, and the digest it must match. A digest mismatch
/// fails the way an unreadable resource does. The comparison is ordinal.
/// </remarks>
internal static class CommonPasswords
{
    /// <summary>What the list holds — one place for the figure and the digest.</summary>
    internal const int Count = 10001;
    /// <summary>
    /// This value is compared ordinally with output from Convert.ToHexStringLower, so it must stay
    /// lowercase.
    /// </summary>
    internal const string Digest = "68782d6a4a19a4768d5f15dd66bd534e7a33055cc755411e33f16d18c50fdcce";

    private const string _resource = "Qualelia.Core.10k-most-common.txt.gz";

    /// <summary>The inflated bytes, returned only once they match <see cref="Digest"/>.</summary>
    internal static byte[] Read()
    {
        using var source = typeof(CommonPasswords).Assembly.GetManifestResourceStream(_resource)
            ?? throw new InvalidOperationException($"{_resource} is not embedded in Qualelia.Core");
        using var inflated = new GZipStream(source, CompressionMode.Decompress);
        using var bytes = new MemoryStream();
        inflated.CopyTo(bytes);
        var data = bytes.ToArray();

        // The hash covers the inflated bytes, not the compressed resource, so recompressing the
        // same text keeps this digest valid.
        var digest = Convert.ToHexStringLower(SHA256.HashData(data));
        if (!string.Equals(digest, Digest, StringComparison.Ordinal))
            throw new InvalidOperationException(
                $"the common-password list is not the pinned one: expected {Digest}, found {digest}");

        return data;
    }
}
