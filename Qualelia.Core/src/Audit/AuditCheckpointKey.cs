/*
 * Keeps one random 32-byte key per vault in a reserved vault entry, and uses it to sign audit
 * checkpoints with HMAC-SHA256. WriteNewKey creates the key once. KeyOf and SavedKeyOf read it
 * back, and Read pairs it with the vault's identity key to make an AuditCheckpointKey. Record
 * builds a checkpoint whose MAC covers the vault name, the sequence number and the previous hash,
 * and Verifies recomputes that MAC. TryRead pulls the vault name and MAC out of a raw log line by
 * fixed offsets from its end, without parsing JSON. Read returns null until a key has been
 * written.
 */
using System.Security.Cryptography;
using System.Text;
using Qualelia.Core.Agents;
using Qualelia.Core.Ownership;

namespace Qualelia.Core.Audit;

/// <summary>
/// What keeps one device or an attacker who reaches another out of a vault whose audit log a third party
/// trusts: 32 random bytes in the vault, which neither the log nor anything that can only read it ever
/// holds, bound to the vault by its identity key.
/// </summary>
/// <remarks><para>
/// It is per vault, not per this device: two paired devices each have a log, and a key held in one
/// machine's keychain would mean neither trusts the other's.
/// </para><para>
/// The cost is that the key is only here where the vault is read and written, so nothing is signed
/// while the vault cannot show its key.
/// </para></remarks>
public sealed record AuditCheckpointKey(byte[] Key, string Vault)
{
    /// <summary>This vault's checkpoint key, or <see langword="null"/> if the vault holds none.</summary>
    public static AuditCheckpointKey? Read(Vault vault, VaultIdentity identity)
    {
        // The identity is checked before the vault is touched, so a missing identity throws even
        // when the vault holds no key. A null vault instead reaches KeyOf and yields null.
        ArgumentNullException.ThrowIfNull(identity);
        var key = AuditCheckpoint.KeyOf(vault);
        // The vault name is taken as given here; Record is where it must be exactly 16 lowercase
        // hex characters.
        return key is null ? null : new AuditCheckpointKey(key, identity.Key);
    }
}

/// <summary>
/// The records the audit log writes so it stops paying to remember what no verification needs any
/// longer, and so a log verifies offline.
/// </summary>
/// <remarks><para>
/// A <c>checkpoint</c> is a record the vault's owner signs, saying this chain was intact then. Without
/// it, dropping old records drops the only thing proving the chain ran for as long as it did.
/// </para><para>
/// The key has to live where compaction reads it, so <see cref="AuditCheckpointKey"/>.
/// </para></remarks>
internal static class AuditCheckpoint
{
    /// <summary>The width of a checkpoint's MAC in hex characters.</summary>
    internal const int MacWidth = 64;

    /// <summary>The method a record is signed as.</summary>
    internal const string Method = "checkpoint";

    /// <summary>The entry the key is saved under, and its single field, so the vault opens like any other.</summary>
    internal const string KeyTitle = "audit-checkpoints";

    /// <summary>See <see cref="KeyTitle"/>.</summary>
    internal const string KeyField = "key";

    /// <summary>The namespace the key's entry lives in.</summary>
    private const string KeyNamespace = ".qualelia/keys";

    /// <summary>32 bytes, the same as every other key this vault holds.</summary>
    private const int _keyBytes = 32;

    /// <summary>What precedes the vault key in a checkpoint line.</summary>
    private static ReadOnlySpan<byte> VaultPrefix => ",\"vault\":\""u8;

    /// <summary>What follows <see cref="VaultPrefix"/> and the vault key before the MAC.</summary>
    private static ReadOnlySpan<byte> MacPrefix => "\",\"checkpoint\":\""u8;

    /// <summary>The width of a checkpoint line's vault and MAC fields.</summary>
    private static int Width => VaultPrefix.Length + 16 + MacPrefix.Length + MacWidth + /*"*/ 1;

    /// <summary>
    /// The checkpoint record: <paramref name="sequence"/> is a real sequence number, so writing it names
    /// which records now stand only through the vault's key - what <see cref="Verifies"/> recomputes.
    /// </summary>
    internal static AuditRecord Record(AuditCheckpointKey key, string session, long sequence, string previous)
    {
        // Checked up front because TryRead finds the MAC at a fixed offset that assumes exactly 16
        // vault characters. IsHex also rejects uppercase, so a name like 0123456789ABCDEF fails.
        if (key.Vault.Length != 16 || !IsHex(key.Vault))
        {
            throw new ArgumentException("a checkpoint names its vault by its 16-character key", nameof(key));
        }

        // Checkpoint holds the 64-character lowercase hex HMAC from Mac, the width that MacWidth
        // names and that TryRead reads back.
        return new AuditRecord
        {
            Tool = Method,
            Client = AuditClient.Unknown,
            // No request, no decision: this is the audit attesting what *it* logged, not what was asked.
            Decision = AuditDecision.Denied,
            Method = AuditMethod.Checkpoint,
            Reason = "the vault's owner signed the log up to here",
            Session = session,
            Vault = key.Vault,
            Checkpoint = Mac(key, sequence, previous),
        };
    }

    /// <summary>Whether <paramref name="mac"/> is what this vault's key says about what is in the log up to here.</summary>
    internal static bool Verifies(AuditCheckpointKey key, long sequence, string previous, string mac)
    {
        // Fixed-time, because it is an equality of something an attacker chose the shape of.
        return CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Mac(key, sequence, previous)), Encoding.ASCII.GetBytes(mac));
    }

    /// <summary>
    /// The vault and the MAC of a line that is exactly a checkpoint in this build's own format, or
    /// <see langword="false"/> for every other line.
    /// </summary>
    internal static bool TryRead(ReadOnlySpan<byte> line, out string vault, out string mac)
    {
        // Both outputs are set first, so every false return leaves them empty rather than partly
        // read.
        vault = string.Empty;
        mac = string.Empty;
        // The checkpoint fields end 149 bytes before the end of the line.
        var tail = Width + AuditChain.TailWidth;
        // The vault prefix is 10 bytes, the vault name 16, the MAC prefix 16, the MAC 64 and the
        // closing quote 1, so Width is 107. Any line under 256 bytes is rejected before slicing.
        if (line.Length < tail)
        {
            return false;
        }

        // This slice is the 107 bytes that end 149 bytes before the line's end. The checks then
        // require the vault prefix at its start, the MAC prefix right after 16 vault bytes, and a
        // quote as its last byte.
        var tailOf = line[^tail..^AuditChain.TailWidth];
        if (!tailOf.StartsWith(VaultPrefix) || !tailOf[(VaultPrefix.Length + 16)..].StartsWith(MacPrefix) || tailOf[^1] != '"')
        {
            return false;
        }

        var read = Encoding.ASCII.GetString(tailOf.Slice(VaultPrefix.Length, 16));
        var declared = Encoding.ASCII.GetString(tailOf.Slice(VaultPrefix.Length + 16 + MacPrefix.Length, MacWidth));
        // The right shape is not enough. The vault name must be lowercase hex and the MAC must
        // pass AuditChain.IsChainValue, so a line with other text in those places is not taken as
        // a checkpoint.
        if (!IsHex(read) || !AuditChain.IsChainValue(declared))
        {
            return false;
        }

        vault = read;
        mac = declared;
        return true;
    }

    /// <summary>The key the vault holds, or <see langword="null"/> if nothing it unwraps shows one.</summary>
    internal static byte[]? KeyOf(Vault? vault)
    {
        // A null vault gives null records, which KeyIn maps to null. Only VaultException and
        // ObjectDisposedException are absorbed; any other exception still propagates.
        try
        {
            return KeyIn(vault?.ReadRecords(KeyNamespace, KeyField));
        }
        catch (Exception exception) when (exception is VaultException or ObjectDisposedException)
        {
            // A vault that cannot say what it holds has no key this device shows, and says so exactly as one with no such entry does.
            return null;
        }
    }

    /// <summary>The key in the vault as it is on disk, or <see langword="null"/> unless the saved records could be read.</summary>
    internal static byte[]? SavedKeyOf(Vault vault)
    {
        // The records are parsed only when ReadSavedRecords returns its type's default value; any
        // other result gives null without looking at them.
        return vault.ReadSavedRecords(KeyNamespace, KeyField, out var records) == default ? KeyIn(records) : null;
    }

    /// <summary>Saves a new key if the vault does not hold one, and says whether it wrote it.</summary>
    internal static bool WriteNewKey(Vault vault)
    {
        // A vault that already yields a key is never overwritten, and the result is then false.
        // Otherwise the result is whatever WriteRecord reports.
        if (KeyOf(vault) is null)
        {
            // The new key is 32 random bytes stored as 44 base64 characters under the reserved
            // namespace and title, the form KeyIn reads back.
            return vault.WriteRecord(new EntryName(KeyNamespace, KeyTitle), AcafIds.Agent, KeyField, Convert.ToBase64String(RandomNumberGenerator.GetBytes(_keyBytes)));
        }

        return false;
    }

    /// <summary>The key in an entry's <c>key</c> field, or <see langword="null"/> for anything that is not one of <see cref="_keyBytes"/> bytes.</summary>
    private static byte[]? KeyIn(IEnumerable<ReservedRecord>? records)
    {
        // Only the first record titled KeyTitle counts, compared ordinally; any later duplicates
        // are ignored.
        var key = records?.FirstOrDefault(record => string.Equals(record.Title, KeyTitle, StringComparison.Ordinal))?.Value;
        var bytes = new byte[_keyBytes];
        // Decoding into a 32-byte buffer fails for longer input, and the written check rejects
        // shorter input, so only exactly 32 decoded bytes become a key.
        return key is not null && Convert.TryFromBase64String(key, bytes, out var written) && written == _keyBytes ? bytes : null;
    }

    /// <summary>What checkpoint <paramref name="sequence"/> is over <paramref name="previous"/>, in hex - over the vault, the sequence and the hash rather than the line.</summary>
    private static string Mac(AuditCheckpointKey key, long sequence, string previous)
    {
        // Deliberately not the chain's own key - see AuditCheckpointKey.
        return Convert.ToHexStringLower(HMACSHA256.HashData(key.Key, Encoding.UTF8.GetBytes(string.Create(System.Globalization.CultureInfo.InvariantCulture, $"qualelia audit checkpoint 1\n{key.Vault}\n{sequence}\n{previous}"))));
    }

    /// <summary>Whether <paramref name="text"/> is lowercase hexadecimal and nothing else.</summary>
    private static bool IsHex(string text) => text.All(c => char.IsAsciiDigit(c) || c is >= 'a' and <= 'f');
}
