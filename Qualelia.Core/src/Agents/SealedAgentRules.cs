/*
 * Keeps an instance home's agent rules in a plain file whose rules count only while an HMAC-SHA256
 * seal verifies. The seal covers a fixed header, the home's id, a change count and the rules'
 * canonical text. The 32-byte key and one count per home live as records under .qualelia/keys in
 * the vault. TryRead recomputes the seal under the vault's current key and count and falls back to
 * the defaults when it differs. TryChange raises the vault count first, then rewrites the file
 * sealed with the new count, making the key on first use. Before each read, a verifying shared
 * copy may be moved into place.
 */
using System.Buffers.Binary;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Qualelia.Core.Agents;

/// <summary>
/// The agents.toml of one instance home, sealed with a key the vault holds and a count
/// of changes the vault holds too.
/// </summary>
/// <remarks>
/// The file is plain, so anyone may edit it; a file whose seal does not match the key
/// and the home's current count is ignored, and the default rules apply in its place.
/// </remarks>
public sealed class SealedAgentRules :
    IAgentRules
{
    /// <summary>What the rule screen shows where the file was changed outside qualelia.</summary>
    public const string IgnoredText =
        "agent rules were changed outside qualelia and are ignored until you set them again";

    /// <summary>The vault title of the key the file is sealed with.</summary>
    internal const string KeyTitle = "agent-rules";

    /// <summary>The vault field that holds the key, base64 of 32 bytes.</summary>
    internal const string KeyField = "key";

    /// <summary>The vault field that holds the count, in decimal text.</summary>
    internal const string CountField = "count";

    private readonly AgentRulesFile _file;
    private readonly Func<Vault?> _vault;
    private readonly Func<Func<Vault, bool>, AgentSave> _save;
    /// <summary>
    /// Set by TryRead and cleared by a successful TryChange; volatile so a later read of Ignored on
    /// any thread sees the latest value.
    /// </summary>
    private volatile string? _ignored;

    /// <summary>
    /// A copy of the rules kept elsewhere, moved into the home's file once it verifies
    /// under the home's vault and the home has no file of its own.
    /// </summary>
    private readonly AgentRulesFile? _shared;

    /// <summary>Opens the file - the vault is asked at each call, since a vault reopened to add a record could belong to another key.</summary>
    public SealedAgentRules(AgentRulesFile file, Func<Vault?> vault,
        Func<Func<Vault, bool>, AgentSave> save, AgentRulesFile? shared = null)
    {
        _shared = shared;
        _file = file ?? throw new ArgumentNullException(nameof(file));
        _vault = vault ?? throw new ArgumentNullException(nameof(vault));
        _save = save ?? throw new ArgumentNullException(nameof(save));
    }

    /// <summary>
    /// What the last read did with a file whose seal did not verify, or null where the
    /// rules are what they say - a sealed file that verifies, or no file at all.
    /// </summary>
    public string? Ignored => _ignored;

    /// <inheritdoc />
    public bool TryRead([NotNullWhen(true)] out AgentRules? rules, out string problem)
    {
        // One vault instance serves both the shared-copy check and the seal check, so both run
        // under the same key.
        var open = _vault();
        AdoptShared(open);
        if (!_file.TryReadFile(out var read, out problem))
        {
            rules = null;
            return false;
        }

        var key = KeyOf(open);
        // A missing file needs no seal and its read rules are used as they are. A present file
        // with no seal, no key, no home id, an unreadable count or a mismatched seal yields the
        // defaults and sets Ignored.
        var trusted = !read.Present || Sealed(read, open, key);
        _ignored = trusted ? null : IgnoredText;
        rules = trusted ? read.Rules : AgentRules.Defaults;
        return true;
    }

    /// <summary>
    /// Moves the shared copy into the home's file where the home has none and the copy
    /// verifies under the open vault.
    /// </summary>
    private void AdoptShared(Vault? open)
    {
        // Any failing condition leaves both files alone. Testing for the home file before moving
        // keeps a home's own file from being replaced by the copy.
        if (_shared == null || open == null ||
            File.Exists(_file.Path) ||
            !_shared.TryReadFile(out var copy, out _) ||
            !copy.Present || !Sealed(copy, open, KeyOf(open)))
        {
            return;
        }

        try
        {
            HomeFiles.MoveWithoutReplacing(_shared.Path, _file.Path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // The copy stays where it is; the next read tries again.
        }
    }

    private bool Sealed(RulesFileRead read, Vault open, byte[]? key)
    {
        var seal = read.Seal;
        string? home;
        if (seal == null || key == null || (home = _file.HomeId()) == null)
        {
            return false;
        }

        var count = Count(open, home);
        // An unreadable count fails the check. An absent count record reads as 0, so a file sealed
        // with count 0 verifies before any change was counted.
        return count != null && Matches(Seal(key, home, count.Value, read.Covered), seal);
    }

    /// <inheritdoc />
    public bool TryChange(Func<AgentRules, AgentRules> change, out string problem)
    {
        ArgumentNullException.ThrowIfNull(change);
        // A change builds on the rules in force. Where the file was ignored, current is the
        // defaults, so the unverified rules are dropped rather than carried forward.
        if (!TryRead(out var current, out problem))
        {
            problem += "; qualelia left it as it is";
            return false;
        }

        if (!TryKey(out var key, out problem) || !_file.TryEnsureHomeId(out var home, out problem))
        {
            return false;
        }

        var next = change(current);
        // ulong.MaxValue is refused because last + 1 would wrap to 0. Example: with last 4, the
        // vault gets "5" and the file is sealed with 5, so any file still sealed with 4 stops
        // verifying.
        if (Count(_vault(), home) is not { } last || last == ulong.MaxValue)
        {
            problem = "the vault's count of agent rule changes cannot be read";
            return false;
        }

        var counted = (last + 1).ToString(CultureInfo.InvariantCulture);
        var saved = _save(vault =>
            vault.WriteRecord(new EntryName(".qualelia/keys", CountTitle(home)),
                AcafIds.Agent, CountField, counted));
        if (!saved.Holds)
        {
            problem = "the change could not be saved in the vault: " + saved.Reason;
            return false;
        }

        // The vault's count is written before the file: a crash between the two leaves a
        // file whose seal no longer matches the count, so its rules are ignored rather
        // than trusted.
        if (!_file.TryWrite(next, Seal(key, home, last + 1, next), out problem))
        {
            return false;
        }

        // The file just written verifies under the new count, so the notice is cleared without
        // another read.
        _ignored = null;
        return true;
    }

    /// <inheritdoc />
    public bool TryDropRetiredFills(Func<bool> mayWrite, out string problem)
    {
        ArgumentNullException.ThrowIfNull(mayWrite);
        problem = string.Empty;

        var open = _vault();
        // Only a file that holds retired fills, verifies now and is allowed by mayWrite is
        // rewritten; an ignored file is left alone.
        if (!_file.TryReadFile(out var read, out _) ||
            !read.HoldsRetiredFills ||
            !Sealed(read, open, KeyOf(open)) ||
            !mayWrite())
        {
            return false;
        }

        // The rules are rewritten unchanged through TryChange, which raises the count once like
        // any other change.
        return TryChange(rules => rules, out problem);
    }

    /// <summary>The rules' canonical text signed with one home's key - the key never enters the file, and a file moved to another home does not verify in it.</summary>
    internal static string Seal(byte[] key, string home, ulong count, AgentRules rules) =>
        Seal(key, home, count, AgentRulesFile.Canonical(rules));

    /// <summary>The seal over one home's id, one of its counts and the covered text.</summary>
    private static string Seal(byte[] key, string home, ulong count, string covered)
    {
        // The header, home id, count and covered text are joined by newlines, with the count in
        // invariant digits. Changing any of them changes the 64-character lowercase hex result.
        var text = string.Create(CultureInfo.InvariantCulture,
            $"qualelia agents.toml 2\n{home}\n{count}\n{covered}");
        return Convert.ToHexStringLower(
            HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(text)));
    }

    /// <summary>Whether a claimed seal is the one the expected covered text hashes to.</summary>
    private static bool Matches(string expected, string seal) =>
        CryptographicOperations.FixedTimeEquals(
            Encoding.ASCII.GetBytes(expected), Encoding.ASCII.GetBytes(seal));

    /// <summary>Reads the home's key out of its vault record, or null where the record does not hold one of exactly 32 bytes.</summary>
    internal static byte[]? KeyOf(Vault? vault)
    {
        try
        {
            var text = vault?.ReadRecords(".qualelia/keys", KeyField)
                .FirstOrDefault(record => string.Equals(record.Title, KeyTitle, StringComparison.Ordinal))
                ?.Value;
            const int keyBytes = 32;
            // Decoding into a 32-byte buffer fails for text longer than 32 bytes, and the length
            // check rejects shorter ones. Only an exact 32-byte key is decoded again and returned.
            return text != null && Convert.TryFromBase64String(text, new byte[keyBytes], out var bytes) &&
                bytes == keyBytes
                ? Convert.FromBase64String(text)
                : null;
        }
        catch (Exception ex) when (ex is VaultException or ObjectDisposedException)
        {
            // A key the vault cannot give reads as no key.
            return null;
        }
    }

    /// <summary>
    /// Writes a new key where the vault holds none.
    /// </summary>
    /// <remarks>
    /// It writes only where there is none: overwriting a key would leave the file's
    /// seal unverifiable.
    /// </remarks>
    internal static bool WriteNewKey(Vault vault) => KeyOf(vault) == null &&
        vault.WriteRecord(new EntryName(".qualelia/keys", KeyTitle),
            AcafIds.Agent, KeyField, Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));

    /// <summary>
    /// The title of one home's count record - the home's id is what ties a count to the
    /// seals written under it.
    /// </summary>
    internal static string CountTitle(string home) => "agent-rules-" + home;

    /// <summary>Reads one home's count out of its vault record, or null where the vault cannot be read or the record does not hold a number.</summary>
    /// <remarks>An absent count means none yet: a first write under the home, which starts from nothing.</remarks>
    private static ulong? Count(Vault? vault, string home)
    {
        try
        {
            // A null vault or a failed read gives null, which callers treat as unverifiable,
            // unlike a missing record, which counts as 0.
            if (vault?.ReadRecords(".qualelia/keys", CountField) is not { } records)
            {
                return null;
            }

            var title = CountTitle(home);
            var counted = records.FirstOrDefault(record =>
                    string.Equals(record.Title, title, StringComparison.Ordinal))
                ?.Value;
            // A missing record or an empty value is 0. NumberStyles.None allows no sign or
            // whitespace, so "+5", " 5" or a value beyond ulong gives null.
            return counted is not { Length: > 0 }
                ? 0
                : !ulong.TryParse(counted, NumberStyles.None, CultureInfo.InvariantCulture, out var stated)
                    ? null
                    : stated;
        }
        catch (Exception ex) when (ex is VaultException or ObjectDisposedException)
        {
            return null;
        }
    }

    /// <summary>Reads the home's key, writing one where the vault holds none.</summary>
    private bool TryKey([NotNullWhen(true)] out byte[]? key, out string problem)
    {
        if (_vault() is not { } first)
        {
            key = null;
            problem = "the vault is locked";
            return false;
        }

        key = KeyOf(first);
        if (key != null)
        {
            problem = string.Empty;
            return true;
        }

        // The fresh key is written through the save callback and then read back from the vault as
        // it now stands rather than taken from made. This way the seal uses whatever key the vault
        // actually holds.
        var made = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        var saved = _save(vault =>
            vault.WriteRecord(new EntryName(".qualelia/keys", KeyTitle),
                AcafIds.Agent, KeyField, made));

        key = saved.Holds ? KeyOf(_vault()) : null;
        problem = key != null ? string.Empty : "the key could not be saved in the vault: " + saved.Reason;
        return key != null;
    }
}
