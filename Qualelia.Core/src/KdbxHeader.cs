/*
 * Reads the first 12 bytes of a file, checks them against two fixed signature words, and takes the
 * format's minor and major versions from the last four bytes. Of does the decoding and returns
 * null on a mismatch. Read turns a short file or a mismatch into a VaultException. IsOlderThan41
 * and IsVaultFile wrap the same read as yes-or-no checks that turn I/O and access failures into
 * false instead of throwing.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using Qualelia.Core.Ownership;

namespace Qualelia.Core;

/// <summary>
/// A vault file's format version, read from its 12-byte signature rather than from the decoder —
/// the create-time KDF demotion has to know whether a kdbx 3 passphrase vault on disk is being asked to vouch
/// for new material (<see cref="IsOlderThan41"/>).
/// </summary>
public readonly record struct KdbxHeader
{
    /// <summary>
    /// Both versions are required members, so a header can only be built with both set, which Of
    /// always does.
    /// </summary>
    public required ushort FormatMajorVersion { get; init; }
    public required ushort FormatMinorVersion { get; init; }

    /// <summary>Reads the version out of a vault file's signature.</summary>
    /// <param name="path">The file's path.</param>
    /// <returns>The file's version.</returns>
    public static KdbxHeader Read(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);

        // The signature fits on the stack, and nothing past the first 12 bytes is ever read.
        Span<byte> signature = stackalloc byte[12];
        // The using covers only the read and its length check, so the file is already closed
        // before decoding and before either exception is thrown.
        using (var file = File.OpenRead(path))
            if (file.ReadAtLeast(signature, signature.Length, throwOnEndOfStream: false) < signature.Length)
                throw new VaultException($"'{path}' is too short to be a KeePass database.");

        // A mismatch names both leading words in hex, read little-endian, so the message shows
        // what the file actually began with.
        return Of(signature) ?? throw new VaultException(
            $"'{path}' is not a KeePass database (signature {BinaryPrimitives.ReadUInt32LittleEndian(signature[..4]):X8} {BinaryPrimitives.ReadUInt32LittleEndian(signature[4..]):X8}).");
    }

    /// <summary>Decodes the version out of a signature, or <c>null</c> when the bytes aren't one.</summary>
    /// <param name="bytes">The first 12 bytes of a file.</param>
    /// <returns>The version, or <c>null</c> for a byte string that isn't a KeePass signature.</returns>
    internal static KdbxHeader? Of(ReadOnlySpan<byte> bytes)
    {
        // Any shorter span is not a signature; both words are compared as little-endian 32-bit
        // values.
        if (bytes.Length < 12
            || BinaryPrimitives.ReadUInt32LittleEndian(bytes[..4]) != KdbxFormat.FileSignature1
            || BinaryPrimitives.ReadUInt32LittleEndian(bytes[4..8]) != KdbxFormat.FileSignature2)
            return null;

        // The minor version comes first at offset 8 and the major at offset 10, each
        // little-endian: bytes 01 00 04 00 there give minor 1 and major 4, that is 4.1.
        return new KdbxHeader
        {
            FormatMinorVersion = BinaryPrimitives.ReadUInt16LittleEndian(bytes[8..]),
            FormatMajorVersion = BinaryPrimitives.ReadUInt16LittleEndian(bytes[10..])
        };
    }

    /// <summary>
    /// Whether <paramref name="path"/> rests as a vault older than kdbx 4.1. An unreadable file is
    /// left to the caller's own open, which already names that failure; the read here only decides whether
    /// the demotion applies.
    /// </summary>
    /// <param name="path">The file's path.</param>
    /// <returns>Whether the file's format is older than 4.1.</returns>
    public static bool IsOlderThan41(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);

        Span<byte> signature = stackalloc byte[12];
        // I/O and access failures give false, which leaves the caller's own open to report them.
        try
        {
            using var file = File.OpenRead(path);
            // A short read is not an error here; only bytes that pass Of's signature check can
            // lead to true.
            file.ReadAtLeast(signature, signature.Length, throwOnEndOfStream: false);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return false; }

        // Any major below 4, or exactly 4.0, counts as older: 3.1 and 4.0 give true, while 4.1,
        // any later version and a non-signature give false.
        return Of(signature) is { } header
            && (header.FormatMajorVersion < 4 || header.FormatMajorVersion == 4 && header.FormatMinorVersion == 0);
    }

    /// <summary>
    /// Whether <paramref name="path"/> is a KeePass database the read side recognises. The file must first pass
    /// <see cref="HandedFile.IsWholeFile"/>; an absent or unreadable file is a plain
    /// "not one," never an error.
    /// </summary>
    /// <param name="path">The file's path.</param>
    /// <returns>Whether the file is a KeePass database, whole.</returns>
    public static bool IsVaultFile(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        // The whole-file check runs first, and a file that fails it is not a vault whatever its
        // bytes say.
        if (!HandedFile.IsWholeFile(path)) return false;

        try
        {
            // Read's exceptions are the verdict: a short file or wrong signature raises
            // VaultException, a missing or locked file an I/O or access exception, and each of
            // these becomes false.
            Read(path);
            return true;
        }
        catch (Exception e) when (e is VaultException or IOException or UnauthorizedAccessException) { return false; }
    }
}
