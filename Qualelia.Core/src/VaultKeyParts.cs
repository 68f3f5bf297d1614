/*
 * Holds a vault's key parts and packs them into one byte array and back, with the password and
 * keyfile bytes wiped on Dispose. ToBytes writes a two-byte header, then the password, keyfile and
 * UTF-8 path through Write, each as a two-byte big-endian length and its bytes. FromBytes walks
 * the same order through Read, checks every length against what remains, and rebuilds through the
 * constructor, so any malformed input ends as one VaultException.
 */
using System.Buffers.Binary;
using System.Text;

namespace Qualelia.Core;

/// <summary>
/// The parts of a vault's key: the password if any, the keyfile's bytes if any, the keyfile's
/// path if any, and a hardware key's slot if any. At least one of password, keyfile and hardware
/// key slot is required.
///
/// The password and keyfile bytes are overwritten in memory when this is disposed.
/// </summary>
public sealed class VaultKeyParts : IDisposable
{
    // A key's bytes: one version byte, the hardware slot byte, then each part in turn as a
    // big-endian length and its bytes.
    private const byte _format = 1;
    private byte[]? _password;
    private byte[]? _keyfile;
    private bool _disposed;

    internal VaultKeyParts(
        byte[]? password, byte[]? keyfile, string? keyfilePath, int? hardwareKeySlot)
    {
        if (password == null && keyfile == null && !hardwareKeySlot.HasValue)
            throw new ArgumentException("A vault's key has at least one part.", nameof(password));
        // Keeps the caller's arrays rather than copies, so Dispose zeroes those very arrays.
        _password = password;
        _keyfile = keyfile;
        KeyfilePath = keyfilePath;
        HardwareKeySlot = hardwareKeySlot;
    }

    /// <summary>The keyfile's path, if any.</summary>
    public string? KeyfilePath { get; }

    /// <summary>The hardware key's slot, 1 or 2, if any.</summary>
    public int? HardwareKeySlot { get; }

    /// <summary>
    /// Returns the held array itself, so its contents are zeroed once this is disposed.
    /// </summary>
    internal byte[]? Password
    {
        get
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            return _password;
        }
    }

    internal byte[]? Keyfile
    {
        get
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            return _keyfile;
        }
    }

    /// <summary>
    /// These parts as the key's bytes, to be read back by FromBytes.
    /// </summary>
    public byte[] ToBytes()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        var path = KeyfilePath is null ? [] : _strictUtf8.GetBytes(KeyfilePath);
        // The 8 is the two header bytes plus a two-byte length for each of the three parts: a
        // 3-byte password with slot 2 and nothing else gives 11 bytes, that is 1, 2, 0, 3, the
        // password, then 0, 0, 0, 0.
        var bytes = new byte[8 + (_password?.Length ?? 0)
                             + (_keyfile?.Length ?? 0) + path.Length];
        bytes[0] = _format;
        bytes[1] = (byte)(HardwareKeySlot ?? 0);
        var at = 2;
        // A missing part is written with length 0, so an empty part and a missing one both read
        // back as null.
        Write(_password ?? [], bytes, ref at);
        Write(_keyfile ?? [], bytes, ref at);
        Write(path, bytes, ref at);
        return bytes;
    }

    /// <summary>The parts written by ToBytes.</summary>
    public static VaultKeyParts FromBytes(ReadOnlySpan<byte> bytes)
    {
        // A slot byte of 0 means no hardware key, and only 1 and 2 are accepted beyond it.
        if (bytes.Length < 2 || bytes[0] != _format || bytes[1] > 2) throw Unreadable();
        var at = 2;
        var password = Read(bytes, ref at);
        var keyfile = Read(bytes, ref at);
        var path = Read(bytes, ref at);
        // Any bytes left after the path make the whole input unreadable.
        if (at != bytes.Length) throw Unreadable();
        try
        {
            return new VaultKeyParts(
                password.Length == 0 ? null : password.ToArray(),
                keyfile.Length == 0 ? null : keyfile.ToArray(),
                path.Length == 0 ? null : _strictUtf8.GetString(path),
                bytes[1] == 0 ? null : bytes[1]);
        }
        catch (ArgumentException)
        {
            throw Unreadable(); // No part at all, or a path that is not UTF-8.
        }
    }

    /// <summary>Overwrites each of the parts in memory.</summary>
    public void Dispose()
    {
        // A second Dispose does nothing.
        if (_disposed) return;
        _disposed = true;
        // A null field converts to an empty span, so a missing part is simply skipped.
        System.Security.Cryptography.CryptographicOperations.ZeroMemory(_password);
        System.Security.Cryptography.CryptographicOperations.ZeroMemory(_keyfile);
        _password = null;
        _keyfile = null;
    }

    private static void Write(ReadOnlySpan<byte> part, byte[] bytes, ref int at)
    {
        BinaryPrimitives.WriteUInt16BigEndian(bytes.AsSpan(at), checked((ushort)part.Length));
        part.CopyTo(bytes.AsSpan(at + 2));
        at += 2 + part.Length;
    }

    private static ReadOnlySpan<byte> Read(ReadOnlySpan<byte> bytes, ref int at)
    {
        // Both checks run before slicing, so a short input or a length past its end throws
        // Unreadable rather than an index error. A part is as long as the two-byte length says, up
        // to the 65535 bytes at which the checked cast in Write throws.
        if (bytes.Length - at < 2) throw Unreadable();
        var length = BinaryPrimitives.ReadUInt16BigEndian(bytes[at..]);
        at += 2;
        if (bytes.Length - at < length) throw Unreadable();
        var part = bytes.Slice(at, length);
        at += length;
        return part;
    }

    private static VaultException Unreadable() =>
        new("Those bytes are not a vault key's parts.");

    private static readonly UTF8Encoding _strictUtf8 = new(false, true);
}
