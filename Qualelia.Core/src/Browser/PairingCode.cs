/*
 * Makes a six-digit code from a 32-byte Base64 key by hashing the key with SHA-256 and reducing
 * the first four bytes of the hash.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Security.Cryptography;

namespace Qualelia.Core.Browser;

/// <summary>
/// A short number derived from an identification key, shown on both sides so a person can compare them by eye.
/// </summary>
public static class PairingCode
{
    /// <summary>The code for a key, for comparison; null when the key isn't 32 bytes in Base64.</summary>
    public static string? Of(string identificationKey)
    {
        ArgumentNullException.ThrowIfNull(identificationKey);
        // A decode longer than 33 bytes fails here, and the written check then rejects every
        // length but 32.
        Span<byte> raw = stackalloc byte[33];
        if (!Convert.TryFromBase64String(identificationKey, raw, out var written) || written != 32)
        {
            return null;
        }

        Span<byte> hash = stackalloc byte[SHA256.HashSizeInBytes];
        SHA256.HashData(raw[..32], hash);
        // For example, leading bytes that read as 4,000,012,345 leave 12,345, which is padded to
        // "012345" and shown as "012 345".
        var digits = (BinaryPrimitives.ReadUInt32BigEndian(hash) % 1_000_000).ToString("D6", CultureInfo.InvariantCulture);
        return digits[..3] + " " + digits[3..];
    }
}
