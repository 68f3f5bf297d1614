/*
 * End-to-end sealing of a share. Seal makes a fresh 32-byte link key (it travels only in the
 * link's fragment) and a salt, stretches the passphrase when there is one (PBKDF2-SHA256), and
 * derives with HKDF one key for AES-256-GCM over the payload's JSON and one for a check value.
 * The server keeps the envelope and the check and never sees the key or the passphrase. TryCheck
 * tests a key and passphrase against the check before a view is spent; TryOpen decrypts.
 * Envelope: base64url(1 | salt 16 | nonce 12 | tag 16 | ciphertext). Check: base64url(1 | salt 16 | mac 32).
 */
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;

namespace Qualelia.Core.Sharing;

/// <summary>Seals and opens share payloads with the link's key and an optional passphrase.</summary>
public static class ShareCrypto
{
    private const byte _version = 1;
    private const int _keyBytes = 32;
    private const int _saltBytes = 16;
    private const int _nonceBytes = 12;
    private const int _tagBytes = 16;

    /// <summary>PBKDF2-SHA256 rounds for a passphrase.</summary>
    private const int _passphraseRounds = 600_000;

    private static readonly byte[] _info = "qualelia share v1"u8.ToArray();
    private static readonly byte[] _checkLabel = "qualelia share check"u8.ToArray();

    /// <summary>Seals <paramref name="payload"/>: the envelope and check for the server, the key for the link.</summary>
    public static (string Envelope, string Check, string Key) Seal(SharePayload payload, ReadOnlySpan<char> passphrase)
    {
        ArgumentNullException.ThrowIfNull(payload);
        var key = RandomNumberGenerator.GetBytes(_keyBytes);
        var salt = RandomNumberGenerator.GetBytes(_saltBytes);
        var (sealing, checking) = Derive(key, passphrase, salt);

        var plain = payload.ToJson();
        var nonce = RandomNumberGenerator.GetBytes(_nonceBytes);
        var sealedBytes = new byte[1 + _saltBytes + _nonceBytes + _tagBytes + plain.Length];
        sealedBytes[0] = _version;
        salt.CopyTo(sealedBytes, 1);
        nonce.CopyTo(sealedBytes, 1 + _saltBytes);
        using (var aes = new AesGcm(sealing, _tagBytes))
        {
            aes.Encrypt(nonce, plain, sealedBytes.AsSpan(1 + _saltBytes + _nonceBytes + _tagBytes),
                sealedBytes.AsSpan(1 + _saltBytes + _nonceBytes, _tagBytes), [_version]);
        }
        CryptographicOperations.ZeroMemory(plain);

        var check = new byte[1 + _saltBytes + 32];
        check[0] = _version;
        salt.CopyTo(check, 1);
        HMACSHA256.HashData(checking, _checkLabel).CopyTo(check, 1 + _saltBytes);
        return (Base64Url.EncodeToString(sealedBytes), Base64Url.EncodeToString(check), Base64Url.EncodeToString(key));
    }

    /// <summary>Whether <paramref name="key"/> and <paramref name="passphrase"/> open the share the check belongs to.</summary>
    public static bool TryCheck(string check, string key, ReadOnlySpan<char> passphrase, out string error)
    {
        error = string.Empty;
        if (!TryDecode(check, out var bytes) || bytes.Length != 1 + _saltBytes + 32 || bytes[0] != _version)
        {
            error = "the share's check value is not one qualelia reads";
            return false;
        }
        if (!TryKey(key, out var keyBytes))
        {
            error = "the link's key is damaged; it may have been copied incompletely";
            return false;
        }
        var (_, checking) = Derive(keyBytes, passphrase, bytes.AsSpan(1, _saltBytes).ToArray());
        if (!CryptographicOperations.FixedTimeEquals(HMACSHA256.HashData(checking, _checkLabel), bytes.AsSpan(1 + _saltBytes)))
        {
            error = "the key or passphrase does not open this share";
            return false;
        }
        return true;
    }

    /// <summary>Decrypts an envelope with the link's key and passphrase.</summary>
    public static bool TryOpen(string envelope, string key, ReadOnlySpan<char> passphrase, out SharePayload payload, out string error)
    {
        payload = null;
        error = string.Empty;
        const int head = 1 + _saltBytes + _nonceBytes + _tagBytes;
        if (!TryDecode(envelope, out var bytes) || bytes.Length < head || bytes[0] != _version)
        {
            error = "what the server sent is not a share qualelia reads";
            return false;
        }
        if (!TryKey(key, out var keyBytes))
        {
            error = "the link's key is damaged; it may have been copied incompletely";
            return false;
        }
        var (sealing, _) = Derive(keyBytes, passphrase, bytes.AsSpan(1, _saltBytes).ToArray());
        var plain = new byte[bytes.Length - head];
        try
        {
            using var aes = new AesGcm(sealing, _tagBytes);
            aes.Decrypt(bytes.AsSpan(1 + _saltBytes, _nonceBytes), bytes.AsSpan(head), bytes.AsSpan(1 + _saltBytes + _nonceBytes, _tagBytes), plain, [_version]);
        }
        catch (AuthenticationTagMismatchException)
        {
            error = "the key or passphrase does not open this share";
            return false;
        }
        var read = SharePayload.TryRead(plain, out payload);
        CryptographicOperations.ZeroMemory(plain);
        if (!read)
        {
            error = "the share opened, but what it holds is not an item qualelia reads";
        }
        return read;
    }

    private static (byte[] Sealing, byte[] Checking) Derive(byte[] key, ReadOnlySpan<char> passphrase, byte[] salt)
    {
        var input = key;
        if (!passphrase.IsEmpty)
        {
            var utf8 = new byte[Encoding.UTF8.GetByteCount(passphrase)];
            Encoding.UTF8.GetBytes(passphrase, utf8);
            var stretched = Rfc2898DeriveBytes.Pbkdf2(utf8, salt, _passphraseRounds, HashAlgorithmName.SHA256, _keyBytes);
            CryptographicOperations.ZeroMemory(utf8);
            input = [.. key, .. stretched];
        }
        var both = HKDF.DeriveKey(HashAlgorithmName.SHA256, input, 64, salt, _info);
        return (both[..32], both[32..]);
    }

    private static bool TryKey(string key, out byte[] bytes) => TryDecode(key, out bytes) && bytes.Length == _keyBytes;

    private static bool TryDecode(string text, out byte[] bytes)
    {
        bytes = [];
        if (string.IsNullOrEmpty(text) || !Base64Url.IsValid(text))
        {
            return false;
        }
        bytes = Base64Url.DecodeFromChars(text);
        return true;
    }
}
