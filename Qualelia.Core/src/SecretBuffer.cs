/*
 * Holds secret text in a pinned char array that grows by copying and wipes every array it lets
 * go of, so the plaintext never becomes a string the buffer cannot erase. Dispose wipes the
 * array; IsZeroed then reports true.
 */
using System.Security.Cryptography;

namespace Qualelia.Core;

/// <summary>Secret characters kept out of strings and wiped on dispose.</summary>
public sealed class SecretBuffer : IDisposable
{
    private char[] _chars = GC.AllocateArray<char>(64, pinned: true);
    private int _length;
    private bool _disposed;

    /// <summary>The live characters; valid until the next append or dispose.</summary>
    public ReadOnlySpan<char> Value => _chars.AsSpan(0, _length);

    public int Length => _length;

    /// <summary><see langword="true"/> once the buffer has been disposed and wiped.</summary>
    public bool IsZeroed => _disposed;

    public void Append(ReadOnlySpan<char> text)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        if (_length + text.Length > _chars.Length)
        {
            var larger = GC.AllocateArray<char>(Math.Max(_chars.Length * 2, _length + text.Length), pinned: true);
            _chars.AsSpan(0, _length).CopyTo(larger);
            Wipe(_chars);
            _chars = larger;
        }
        text.CopyTo(_chars.AsSpan(_length));
        _length += text.Length;
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        Wipe(_chars);
        _length = 0;
        _disposed = true;
    }

    private static void Wipe(char[] chars) =>
        CryptographicOperations.ZeroMemory(System.Runtime.InteropServices.MemoryMarshal.AsBytes(chars.AsSpan()));
}
