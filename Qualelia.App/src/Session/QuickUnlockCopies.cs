/*
 * Holds, in memory, one sealed copy of each vault's key parts, keyed by the vault's key string.
 * Keep draws a random challenge, asks the quick-unlock keys for a response, hashes that response
 * with SHA-256 into an AES key, and encrypts the parts with the vault key as associated data. Open
 * gets the stored challenge answered and decrypts. A per-vault count raised by Forget lets Keep
 * throw away a result worked out before a Forget. Hardware calls and cryptography run outside the
 * gate, and every copy discarded or replaced is zeroed and its challenge passed to the keys'
 * Forget.
 */
using System.Security.Cryptography;
using System.Text;
using Qualelia.Core;
using Qualelia.Core.Ownership;

namespace Qualelia.App.Session;

/// <summary>
/// The account's quick copies of vault keys: each sealed with AES-GCM under a key
/// released by the quick-unlock keys for that copy's own challenge, and bound to its vault.
/// </summary>
internal sealed class QuickUnlockCopies : IDisposable
{
    private const int _challengeLength = 32;
    /// <summary>
    /// 12 bytes is the standard AES-GCM nonce size, and 16 is the full tag length.
    /// </summary>
    private const int _nonceLength = 12;
    private const int _tagLength = 16;

    private readonly IQuickUnlockKeys _keys;
    private readonly Lock _gate = new();
    private readonly Dictionary<string, Sealed> _copies = new(StringComparer.Ordinal);
    /// <summary>
    /// How many times each vault was forgotten; a missing entry counts as 0, and entries are never
    /// removed.
    /// </summary>
    private readonly Dictionary<string, long> _forgotten = new(StringComparer.Ordinal);
    private bool _disposed;

    internal QuickUnlockCopies(IQuickUnlockKeys keys)
    {
        ArgumentNullException.ThrowIfNull(keys);
        _keys = keys;
    }

    /// <summary>One sealed copy: the challenge its key answers, and the nonce, ciphertext and tag.</summary>
    private sealed record Sealed(byte[] Challenge, byte[] Nonce, byte[] Cipher, byte[] Tag)
    {
        internal void Clear()
        {
            // Challenge and nonce are not zeroed, because Clear then passes the challenge to the
            // keys' Forget.
            CryptographicOperations.ZeroMemory(Cipher);
            CryptographicOperations.ZeroMemory(Tag);
        }
    }

    /// <summary>The name of the quick-unlock route these copies use.</summary>
    internal string Name => _keys.Name;

    /// <summary>How many vaults this account holds a quick copy of.</summary>
    internal int Count
    {
        get
        {
            using (_gate.EnterScope())
                return _copies.Count;
        }
    }

    /// <summary>Whether this account holds a copy of this vault.</summary>
    internal bool Has(VaultIdentity vault)
    {
        ArgumentNullException.ThrowIfNull(vault);
        using (_gate.EnterScope())
            return _copies.ContainsKey(vault.Key);
    }

    /// <summary>A number that changes every time this vault's copy is forgotten, so that work begun before
    /// the change cannot put a copy back.</summary>
    internal long Generation(VaultIdentity vault)
    {
        ArgumentNullException.ThrowIfNull(vault);
        using (_gate.EnterScope())
            return _forgotten.GetValueOrDefault(vault.Key);
    }

    /// <summary>Seals a copy of the key under a fresh challenge, and keeps it only if the vault has not
    /// been forgotten since <paramref name="generation"/> was read; any earlier copy is cleared.</summary>
    internal QuickUnlockOutcome Keep(VaultIdentity vault, VaultKeyParts parts, long generation)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(parts);
        if (!_keys.IsAvailable())
            return QuickUnlockOutcome.Unavailable;
        var challenge = RandomNumberGenerator.GetBytes(_challengeLength);
        // When no key is released, nothing is sealed and the mapped outcome is returned.
        var outcome = Released(_keys.Make(challenge, out var released), released, out var key);
        if (outcome != QuickUnlockOutcome.Done)
            return outcome;
        var nonce = RandomNumberGenerator.GetBytes(_nonceLength);
        var plain = parts.ToBytes();
        var cipher = new byte[plain.Length];
        var tag = new byte[_tagLength];
        try
        {
            using var aes = new AesGcm(key, _tagLength);
            // Binding to the vault's key means a copy presented for another vault fails the tag
            // check.
            aes.Encrypt(nonce, plain, cipher, tag, Bound(vault));
        }
        finally
        {
            // Plaintext and key are zeroed even when encryption throws.
            CryptographicOperations.ZeroMemory(plain);
            CryptographicOperations.ZeroMemory(key);
        }
        var copy = new Sealed(challenge, nonce, cipher, tag);
        Sealed? replaced = null;
        var kept = false;
        using (_gate.EnterScope())
        {
            // Example: Generation read 0, then a Forget during Make raised it to 1; 1 is not 0, so
            // the copy is not kept and the result is None. A disposed set keeps nothing either.
            if (!_disposed && _forgotten.GetValueOrDefault(vault.Key) == generation)
            {
                _copies.Remove(vault.Key, out replaced);
                _copies[vault.Key] = copy;
                kept = true;
            }
        }
        // When kept, the copy it replaced is cleared; when not, the new copy is, so its challenge
        // is forgotten too.
        Clear(kept ? replaced : copy);
        return kept ? QuickUnlockOutcome.Done : QuickUnlockOutcome.None;
    }

    /// <summary>Hands back the vault key this account's copy holds.
    /// <see cref="QuickUnlockOutcome.Unreadable"/> means the copy is there but cannot be opened,
    /// and the copy has been thrown away.</summary>
    internal QuickUnlockOutcome Open(VaultIdentity vault, out VaultKeyParts parts)
    {
        ArgumentNullException.ThrowIfNull(vault);
        parts = null!;
        Sealed? copy;
        using (_gate.EnterScope())
            _copies.TryGetValue(vault.Key, out copy);
        if (copy is null)
            return QuickUnlockOutcome.None;
        if (!_keys.IsAvailable())
            return QuickUnlockOutcome.Unavailable;
        // The copy was fetched under the gate, but the keys are asked outside it, so another call
        // may replace or drop the copy meanwhile.
        var outcome = Released(_keys.Answer(copy.Challenge, out var released), released, out var key);
        if (outcome != QuickUnlockOutcome.Done)
        {
            if (outcome == QuickUnlockOutcome.Unreadable)
                Drop(vault, copy);
            return outcome;
        }
        var plain = new byte[copy.Cipher.Length];
        try
        {
            using var aes = new AesGcm(key, _tagLength);
            aes.Decrypt(copy.Nonce, copy.Cipher, copy.Tag, plain, Bound(vault));
            parts = VaultKeyParts.FromBytes(plain);
            return QuickUnlockOutcome.Done;
        }
        catch (Exception ex) when (ex is AuthenticationTagMismatchException or VaultException)
        {
            Drop(vault, copy);
            return QuickUnlockOutcome.Unreadable;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(plain);
            CryptographicOperations.ZeroMemory(key);
        }
    }

    /// <summary>Gives this vault's copy away. The generation moves on first, so work in flight
    /// cannot put a copy back.</summary>
    internal void Forget(VaultIdentity vault)
    {
        ArgumentNullException.ThrowIfNull(vault);
        Sealed? copy;
        using (_gate.EnterScope())
        {
            // The count rises under the same gate in which Keep compares it, so a Keep that
            // finishes later sees the new number.
            _forgotten[vault.Key] = _forgotten.GetValueOrDefault(vault.Key) + 1;
            _copies.Remove(vault.Key, out copy);
        }
        Clear(copy);
    }

    /// <summary>The challenge followed by the nonce, ciphertext and tag of this vault's copy, or null
    /// when there is none.</summary>
    internal byte[]? SealedFor(VaultIdentity vault)
    {
        using (_gate.EnterScope())
        {
            if (!_copies.TryGetValue(vault.Key, out var copy))
                return null;
            List<byte> bytes = [];
            bytes.AddRange(copy.Challenge);
            bytes.AddRange(copy.Nonce);
            bytes.AddRange(copy.Cipher);
            bytes.AddRange(copy.Tag);
            // Layout: 32 challenge bytes, 12 nonce bytes, ciphertext as long as the plaintext,
            // then a 16-byte tag. For 40 bytes of key parts that is 100 bytes.
            return bytes.ToArray();
        }
    }

    /// <summary>Clears every copy and keeps no new ones.</summary>
    public void Dispose()
    {
        List<Sealed> copies;
        using (_gate.EnterScope())
        {
            // Keep checks this flag and stores nothing afterwards; with the copies gone, Open
            // returns None.
            _disposed = true;
            copies = [.. _copies.Values];
            _copies.Clear();
        }
        foreach (var copy in copies)
            Clear(copy);
    }

    /// <summary>Throws the copy away, unless something else has already been put in its place.</summary>
    private void Drop(VaultIdentity vault, Sealed copy)
    {
        using (_gate.EnterScope())
        {
            // Record equality compares the array references, so a newer copy with fresh arrays
            // counts as different and is left in place.
            if (!_copies.TryGetValue(vault.Key, out var current) || current != copy)
                return;
            _copies.Remove(vault.Key);
        }
        Clear(copy);
    }

    /// <summary>Zeroes a copy's sealed bytes and has the keys forget its challenge.</summary>
    private void Clear(Sealed? copy)
    {
        if (copy is null)
            return;
        copy.Clear();
        _keys.Forget(copy.Challenge);
    }

    private static QuickUnlockOutcome Released(KeyOutcome outcome, byte[]? released, out byte[] key)
    {
        key = [];
        // With no response or any outcome but Done, whatever was released is zeroed and the
        // outcome is mapped; Gone becomes Unreadable, so Open discards the copy.
        if (released is null || outcome != KeyOutcome.Released)
        {
            CryptographicOperations.ZeroMemory(released);
            return outcome switch
            {
                KeyOutcome.Cancelled => QuickUnlockOutcome.Cancelled,
                KeyOutcome.Unavailable => QuickUnlockOutcome.Unavailable,
                KeyOutcome.Gone => QuickUnlockOutcome.Unreadable,
                _ => QuickUnlockOutcome.Failed,
            };
        }
        try
        {
            // Hashing gives a 32-byte AES-256 key, whatever the length of the response.
            key = SHA256.HashData(released);
            return QuickUnlockOutcome.Done;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(released);
        }
    }

    private static byte[] Bound(VaultIdentity vault) => Encoding.UTF8.GetBytes(vault.Key);
}
