/*
 * Keeps a JSON list of browser pairings that counts a pairing only while some vault vouches for
 * it: each vault holds a random 32-byte key and a change counter, and a pairing is vouched for
 * when it carries an HMAC seal made with that key over the file's home id, the vault's current
 * count and the pairing's fields. Reads go through Load and Vouched, which silently drop records
 * that are malformed or carry no matching seal. Every change goes through TryChange, which takes
 * the lock file, reloads, applies an edit to the vouched pairings, bumps each vault's counter and
 * reseals, then rewrites the whole file. Bumping the counter leaves every seal made under the old
 * count unable to verify for that vault.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Qualelia.Core.Browser;

public sealed class BrowserPairings
{
    public const string FileName = "browsers.json";

    internal const string KeyTitle = "browser-pairings";
    internal const string KeyField = "key";
    internal const string CountField = "count";

    /// <summary>
    /// Whole seconds in UTC with a literal Z, so fractions of a second never reach the file or a
    /// seal.
    /// </summary>
    private const string _timestampFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";

    /// <summary>
    /// How long Lease keeps retrying a busy lock file before it gives up.
    /// </summary>
    private static readonly TimeSpan _lockWait = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Parsing rejects an object that repeats a property name, so every field read has exactly one
    /// value.
    /// </summary>
    private static readonly JsonDocumentOptions _strict =
        new() { AllowDuplicateProperties = false };

    public BrowserPairings(string path)
    {
        Path = System.IO.Path.GetFullPath(
            path ?? throw new ArgumentNullException(nameof(path)));
    }

    public string Path { get; }

    public static BrowserPairings In(string home) => new(System.IO.Path.Combine(home, FileName));

    /// <summary>
    /// Returns the file's random home id, creating the file with no pairings if it is missing or
    /// garbled; returns null if the file cannot be read, locked or written.
    /// </summary>
    public string? HomeId()
    {
        switch (Load(out Held held))
        {
            case Loaded.Read:
                return held.Home;

            case Loaded.Unreadable:
                return null;

            default:
                break;
        }

        using System.IO.FileStream? lease = Lease(out _);
        if (lease is null)
        {
            return null;
        }

        if (Load(out held) is Loaded.Read)
        {
            return held.Home;
        }

        Held fresh = new(NewHome(), Array.Empty<Stored>());

        return TryWrite(fresh, out _) ? fresh.Home : null;
    }

    /// <summary>
    /// A missing, garbled or unreadable file yields an empty list, and so does a file whose
    /// pairings no given vault vouches for.
    /// </summary>
    public IReadOnlyList<BrowserPairing> List(IReadOnlyList<Vault> vaults)
    {
        ArgumentNullException.ThrowIfNull(vaults);

        if (Load(out Held held) is not Loaded.Read)
        {
            return Array.Empty<BrowserPairing>();
        }

        return new List<BrowserPairing>(
            Vouched(held, vaults)
                .Select(stored => stored.Pairing)
                .OrderBy(pairing => pairing.Id, StringComparer.Ordinal)
                .ThenBy(pairing => pairing.Created));
    }

    /// <summary>
    /// Succeeds only for a vouched pairing whose id, identity and key hash all match; a missing or
    /// garbled file falls through with no pairings and so reports Unknown, and only a file that
    /// cannot be read reports Unreadable.
    /// </summary>
    public PairingCheck Verify(
        IReadOnlyList<Vault> vaults,
        string id,
        BrowserIdentity identity,
        string identificationKey,
        [NotNullWhen(true)] out BrowserPairing? pairing)
    {
        ArgumentNullException.ThrowIfNull(vaults);
        ArgumentNullException.ThrowIfNull(id);
        ArgumentNullException.ThrowIfNull(identity);
        ArgumentNullException.ThrowIfNull(identificationKey);

        pairing = null;

        if (Load(out Held held) is Loaded.Unreadable)
        {
            return PairingCheck.Unreadable;
        }

        // A key that does not decode to exactly 32 bytes can match no pairing.
        string? presented = KeyHash(identificationKey);
        if (presented is null)
        {
            return PairingCheck.Unknown;
        }

        // The hex hashes are compared in fixed time, so how long the check takes does not depend
        // on how many leading characters match.
        Stored? stored = Vouched(held, vaults).FirstOrDefault(stored =>
            string.Equals(stored.Pairing.Id, id, StringComparison.Ordinal) &&
            ReferenceEquals(stored.Pairing.Identity, identity) &&
            CryptographicOperations.FixedTimeEquals(
                Encoding.ASCII.GetBytes(stored.KeyHash),
                Encoding.ASCII.GetBytes(presented)));

        if (stored is null)
        {
            return PairingCheck.Unknown;
        }

        pairing = stored.Pairing;

        return PairingCheck.Valid;
    }

    /// <summary>
    /// True only if the file reads and every vault on its own vouches for the pairing; with an
    /// empty vault list this is true whenever the file reads.
    /// </summary>
    public bool AllVouch(IReadOnlyList<Vault> vaults, BrowserPairing pairing)
    {
        ArgumentNullException.ThrowIfNull(vaults);
        ArgumentNullException.ThrowIfNull(pairing);

        return Load(out Held held) is Loaded.Read
            && vaults.All(vault => Vouched(held, [vault]).Any(stored => stored.Pairing == pairing));
    }

    public bool TryAdd(
        IReadOnlyList<PairingVault> vaults,
        string id,
        BrowserIdentity identity,
        string identificationKey,
        DateTimeOffset now,
        out string problem)
    {
        ArgumentNullException.ThrowIfNull(id);
        ArgumentNullException.ThrowIfNull(identity);
        ArgumentNullException.ThrowIfNull(identificationKey);

        // The key is checked before the lock is taken, so a bad key never touches the file or the
        // vaults.
        string? hash = KeyHash(identificationKey);
        if (hash is null)
        {
            problem = "the extension's key is not a public key";
            return false;
        }

        // Created is cut to whole seconds because seals cover the timestamp as written to the
        // file; a pairing made at 12.345 s is sealed and stored as 12 s, and it verifies the same
        // way after being read back. Its empty seal map is filled in by TryChange.
        Stored added = new(
            new BrowserPairing(id, identity, Truncated(now)),
            hash,
            new Dictionary<string, string>(StringComparer.Ordinal));

        return TryChange(
            vaults,
            vouched =>
            {
                // Names are checked only against vouched pairings, so an entry that no given vault
                // vouches for does not block a new pairing with its name.
                string? named = PairingNames.Problem(id, vouched.Select(
                    stored => stored.Pairing.Id));

                if (named is not null)
                {
                    return (null, named);
                }

                return (
                    [.. vouched, added],
                    string.Empty);
            },
            out problem);
    }

    /// <summary>
    /// The removed pairing is reported only when the file was actually written; a failed lock,
    /// vault save or write leaves removed null.
    /// </summary>
    public bool TryRemove(
        IReadOnlyList<PairingVault> vaults,
        string id,
        [NotNullWhen(true)] out BrowserPairing? removed,
        out string problem)
    {
        ArgumentNullException.ThrowIfNull(id);

        BrowserPairing? found = null;

        bool done = TryChange(
            vaults,
            vouched =>
            {
                found = vouched.FirstOrDefault(stored => string.Equals(
                    stored.Pairing.Id, id, StringComparison.Ordinal))?.Pairing;

                if (found is null)
                {
                    return (null, "no pairing has this name any more");
                }

                // Dropping the pairing from the edited list is what lets TryChange treat it as
                // outgoing and leave it out of the rewritten file.
                List<Stored> remaining = new(
                    vouched.Where(stored => stored.Pairing != found));

                return (remaining, string.Empty);
            },
            out problem);

        removed = done ? found : null;
        return removed is not null;
    }

    /// <summary>
    /// Makes no edit but still runs TryChange, so every vouched pairing is resealed under each
    /// vault's bumped count and a vault without a key gets one.
    /// </summary>
    public bool TryAdopt(
        IReadOnlyList<PairingVault> vaults,
        out string problem)
    {
        return TryChange(vaults, vouched => (vouched, string.Empty), out problem);
    }

    /// <summary>
    /// Returns the lowercase hex SHA-256 of a base64 key that decodes to exactly 32 bytes, or null
    /// otherwise.
    /// </summary>
    public static string? KeyHash(string identificationKey)
    {
        ArgumentNullException.ThrowIfNull(identificationKey);

        // One byte more than needed: a 33-byte decode fits but fails the length check, and
        // anything longer fails to fit, so only exactly 32 bytes pass.
        Span<byte> key = stackalloc byte[33];

        if (!Convert.TryFromBase64String(identificationKey, key, out int written) ||
            written != 32)
        {
            return null;
        }

        return Convert.ToHexStringLower(SHA256.HashData(key[..32]));
    }

    internal static string CountTitle(string home) => "browser-pairings-" + home;

    /// <summary>
    /// The fields are written as a JSON array so each is escaped and delimited, and a different
    /// split of the same characters between fields cannot produce the same bytes. Including home
    /// ties a seal to this file, and count ties it to the vault's current counter value.
    /// </summary>
    internal static string Seal(
        byte[] key, string home, ulong count, BrowserPairing pairing, string keyHash)
    {
        using MemoryStream content = new();
        using (Utf8JsonWriter json = new(content))
        {
            json.WriteStartArray();
            json.WriteStringValue("qualelia browsers.json 1");
            json.WriteStringValue(home);
            json.WriteStringValue(count.ToString(CultureInfo.InvariantCulture));
            json.WriteStringValue(pairing.Id);
            json.WriteStringValue(pairing.Identity.Caller);
            json.WriteStringValue(Timestamp(pairing.Created));
            json.WriteStringValue(keyHash);
            json.WriteEndArray();
        }

        return Convert.ToHexStringLower(HMACSHA256.HashData(key, content.ToArray()));
    }

    /// <summary>
    /// Names a seal by the first 32 hex characters of an HMAC over a fixed label, so seals from
    /// different vault keys can sit side by side without the key itself appearing in the file.
    /// </summary>
    internal static string SealId(byte[] key) =>
        Convert.ToHexStringLower(HMACSHA256.HashData(
            key, Encoding.ASCII.GetBytes("qualelia browsers.json id")))[..32];

    /// <summary>
    /// Vaults whose key or count cannot be read are skipped; a pairing counts if any remaining
    /// vault's key and count reproduce the seal stored under that key's seal id.
    /// </summary>
    private static IEnumerable<Stored> Vouched(Held held, IReadOnlyList<Vault> vaults)
    {
        List<(byte[] Key, ulong Count)> vouchers = new(vaults
            .Select(vault => Voucher(vault, held.Home))
            .OfType<(byte[], ulong)>());

        return held.Pairings.Where(
            stored => vouchers.Any(voucher => Holds(stored, held.Home, voucher.Key, voucher.Count)));
    }

    private static bool Holds(Stored stored, string home, byte[] key, ulong count)
    {
        return stored.Seals.TryGetValue(SealId(key), out string? seal) &&
            CryptographicOperations.FixedTimeEquals(
                Encoding.ASCII.GetBytes(Seal(key, home, count, stored.Pairing, stored.KeyHash)),
                Encoding.ASCII.GetBytes(seal));
    }

    /// <summary>
    /// Yields a key and count only when both can be read; the count is not read at all when the key
    /// is missing.
    /// </summary>
    private static (byte[], ulong)? Voucher(Vault vault, string home)
    {
        byte[]? key = KeyOf(vault);
        ulong? count = key is null ? null : CountOf(vault, home);

        return key is not null && count is not null ? (key, count.Value) : null;
    }

    private static byte[]? KeyOf(Vault vault)
    {
        try
        {
            string? stored = vault.ReadRecords(".qualelia/keys", KeyField)
                .FirstOrDefault(record => string.Equals(
                    record.Title, KeyTitle, StringComparison.Ordinal))?.Value;

            // Decoding into a 32-byte buffer makes any longer value fail, so only a key of exactly
            // 32 bytes is returned.
            return stored is not null &&
                Convert.TryFromBase64String(stored, new byte[32], out int written) &&
                written == 32
                    ? Convert.FromBase64String(stored)
                    : null;
        }
        catch (VaultException)
        {
            return null;
        }
    }

    private static ulong? CountOf(Vault vault, string home)
    {
        try
        {
            string title = CountTitle(home);

            string? stored = vault.ReadRecords(".qualelia/keys", CountField)
                .FirstOrDefault(record => string.Equals(record.Title, title, StringComparison.Ordinal))
                ?.Value;

            // A missing or empty count record means zero changes so far; anything other than plain
            // decimal digits, such as a sign or spaces, yields null. For example "7" gives 7.
            return stored is { Length: > 0 }
                ? ulong.TryParse(stored, NumberStyles.None, CultureInfo.InvariantCulture, out ulong count)
                    ? count
                    : null
                : 0;
        }
        catch (VaultException)
        {
            return null;
        }
    }

    private bool TryChange(
        IReadOnlyList<PairingVault> vaults,
        Func<IReadOnlyList<Stored>, (IReadOnlyList<Stored>?, string)> edit,
        out string problem)
    {
        ArgumentNullException.ThrowIfNull(vaults);

        // With no vaults nothing could vouch for or seal the result, so the change is refused
        // before the lock is taken.
        if (vaults.Count == 0)
        {
            problem = "the vault is locked";
            return false;
        }

        using System.IO.FileStream? lease = Lease(out problem);
        if (lease is null)
        {
            return false;
        }

        // A missing or garbled file is treated as empty with a new home id, so the edit replaces
        // it; an unreadable one stops the change.
        Held? held = Load(out Held read) switch
        {
            Loaded.Read => read,
            Loaded.Unreadable => null,
            _ => new Held(NewHome(), Array.Empty<Stored>()),
        };

        if (held is null)
        {
            problem = Path + " could not be read";
            return false;
        }

        List<Stored> vouched = Vouched(held, vaults.Select(vault => vault.Vault).ToList()).ToList();

        (IReadOnlyList<Stored>? edited, string note) = edit(vouched);

        if (edited is null)
        {
            problem = note;
            return false;
        }

        // Stored is a record, so membership tests compare its pairing, its key hash and which seal
        // dictionary it holds.
        HashSet<Stored> outgoing = new(vouched.Except(edited));

        // Pairings that no given vault vouches for are kept as they are; vouched pairings that the
        // edit dropped are left out; new records from the edit are appended.
        List<Stored> pairings =
        [
            ..held.Pairings.Where(stored => !outgoing.Contains(stored)),
            ..edited.Except(held.Pairings),
        ];

        // The first vault must save its bumped count or nothing is written; a later vault that
        // fails is skipped, and its seals are left untouched.
        for (int index = 0; index < vaults.Count; index++)
        {
            (byte[] key, ulong count)? counted = Counted(
                vaults[index], held.Home, out string countProblem);

            if (counted is null)
            {
                if (index == 0)
                {
                    problem = countProblem;
                    return false;
                }

                continue;
            }

            string sealId = SealId(counted.Value.key);

            // Every pairing loses this vault's old seal, which could not verify under the new
            // count anyway, and only the edited pairings are sealed again with the new count.
            foreach (Stored stored in pairings)
            {
                stored.Seals.Remove(sealId);

                if (edited.Contains(stored))
                {
                    stored.Seals[sealId] = Seal(
                        counted.Value.key, held.Home, counted.Value.count,
                        stored.Pairing, stored.KeyHash);
                }
            }
        }

        return TryWrite(held with { Pairings = pairings }, out problem);
    }

    /// <summary>
    /// Saves the vault with its count raised by one, plus a new random key if it had none, and
    /// returns the key and the raised count for sealing. A count of ulong.MaxValue is refused so
    /// the increment cannot overflow.
    /// </summary>
    private static (byte[] Key, ulong Count)? Counted(
        PairingVault vault, string home, out string problem)
    {
        try
        {
            byte[]? key = KeyOf(vault.Vault);
            byte[]? made = key is null ? RandomNumberGenerator.GetBytes(32) : null;

            if (CountOf(vault.Vault, home) is not { } count || count is ulong.MaxValue)
            {
                problem = "the vault's count of pairing changes cannot be read";
                return null;
            }

            string counted = (count + 1).ToString(CultureInfo.InvariantCulture);

            Qualelia.Core.Agents.AgentSave saved = vault.Save(open =>
            {
                // The key record is written only when a key had to be made.
                bool wrote = made is not null &&
                    open.WriteRecord(
                        new EntryName(".qualelia/keys", KeyTitle),
                        Qualelia.Core.Agents.AcafIds.Agent, KeyField, Convert.ToBase64String(made));

                // The compound assignment always calls WriteRecord, so the count is written
                // whether or not a key was.
                wrote |= open.WriteRecord(
                    new EntryName(".qualelia/keys", CountTitle(home)),
                    Qualelia.Core.Agents.AcafIds.Agent, CountField, counted);

                // The non-short-circuit OR runs the retirement in every save and reports a change
                // if any of the three steps changed the vault.
                return RetireOwnPairings(open) | wrote;
            });

            if (!saved.Holds)
            {
                problem = "the vault was not saved: " + saved.Reason;
                return null;
            }

            problem = string.Empty;
            // Exactly one of key and made is non-null here, because made is only created when key
            // is null.
            return (key ?? made!, count + 1);
        }
        catch (ObjectDisposedException)
        {
            problem = "the vault is locked";
            return null;
        }
    }

    /// <summary>
    /// Deletes every entry under the .qualelia/browsers group, purging those that went to the
    /// recycle bin; an entry that fails to delete is skipped, and the result says whether any were
    /// removed.
    /// </summary>
    private static bool RetireOwnPairings(Vault open)
    {
        bool retired = false;

        foreach (string title in open.ReadEntries(true)
            .Where(entry => string.Equals(
                entry.GroupPath, ".qualelia/browsers", StringComparison.Ordinal))
            .Select(entry => entry.Title)
            .Distinct(StringComparer.Ordinal)
            .ToList())
        {
            try
            {
                if (open.RemoveEntry(
                        new EntryName(".qualelia/browsers", title), out RecycledEntryId removed) ==
                    DeletionOutcome.Recycled)
                {
                    open.PurgeRecycled(removed);
                }

                retired = true;
            }
            catch (VaultException)
            {
            }
        }

        return retired;
    }

    /// <summary>
    /// Creates the folder, then holds the lock file next to the pairings file. An IOException is
    /// retried every 50 ms until five seconds have passed; after that, or at once for a denied
    /// access, it returns null with a message.
    /// </summary>
    private System.IO.FileStream? Lease(out string problem)
    {
        string? folder = System.IO.Path.GetDirectoryName(Path);
        long deadline = Environment.TickCount64 + (long)_lockWait.TotalMilliseconds;

        while (true)
        {
            try
            {
                HomeFiles.CreateOwnerOnlyFolder(folder);
                problem = string.Empty;
                return HomeFiles.Hold(Path + ".lock");
            }
            catch (IOException) when (Environment.TickCount64 < deadline)
            {
                Thread.Sleep(50);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                problem = Path + " is being changed by another qualelia, or cannot be locked: " +
                    exception.Message;
                return null;
            }
        }
    }

    private Loaded Load(out Held held)
    {
        // Held gets an empty value first so the out parameter is set on every return path.
        held = new Held(string.Empty, Array.Empty<Stored>());

        byte[] bytes;
        try
        {
            bytes = File.ReadAllBytes(Path);
        }
        catch (Exception exception) when (exception is FileNotFoundException or DirectoryNotFoundException)
        {
            return Loaded.Missing;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return Loaded.Unreadable;
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(bytes, _strict);
            JsonElement root = document.RootElement;

            if (root.ValueKind != JsonValueKind.Object ||
                !root.TryGetProperty("v", out JsonElement version) ||
                !version.TryGetInt32(out int number) || number != 1 ||
                !root.TryGetProperty("home", out JsonElement homeValue))
            {
                return Loaded.Garbled;
            }

            string? home = homeValue.GetString();

            // The home id must be 32 lowercase hex characters, the form NewHome writes.
            if (home is not { Length: 32 } || !home.All(char.IsAsciiHexDigitLower) ||
                !root.TryGetProperty("pairings", out JsonElement array) ||
                array.ValueKind != JsonValueKind.Array)
            {
                return Loaded.Garbled;
            }

            // Records that fail to parse become null and are filtered out, so one bad record hides
            // only itself and not the whole file.
            List<Stored> pairings = new(array.EnumerateArray().Select(Read).OfType<Stored>());

            held = new Held(home, pairings);

            return Loaded.Read;
        }
        catch (Exception exception) when (exception is JsonException or InvalidOperationException)
        {
            return Loaded.Garbled;
        }
    }

    /// <summary>
    /// Turns a wrongly typed field inside one record into a dropped record instead of a garbled
    /// file.
    /// </summary>
    private static Stored? Read(JsonElement record)
    {
        try
        {
            return ReadWhole(record);
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    private static Stored? ReadWhole(JsonElement record)
    {
        // Each field must have the shape the writer produces: a name PairingNames accepts, a known
        // identity, a timestamp in the whole-second format, a 64-character lowercase hex key hash
        // and an object of seals.
        if (record.ValueKind != JsonValueKind.Object ||
            !record.TryGetProperty("name", out JsonElement nameValue) ||
            nameValue.GetString() is not { } name || PairingNames.Problem(name, []) is not null ||
            !record.TryGetProperty("identity", out JsonElement identityValue) ||
            BrowserIdentity.Of(identityValue.GetString()) is not { } identity ||
            !record.TryGetProperty("created", out JsonElement createdValue) ||
            !DateTimeOffset.TryParseExact(
                createdValue.GetString(), _timestampFormat, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTimeOffset created) ||
            !record.TryGetProperty(KeyField, out JsonElement keyValue) ||
            keyValue.GetString() is not { Length: 64 } keyHash ||
            !keyHash.All(char.IsAsciiHexDigitLower) ||
            !record.TryGetProperty("seals", out JsonElement sealsValue) ||
            sealsValue.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        Dictionary<string, string> seals = new(StringComparer.Ordinal);

        foreach (JsonProperty seal in sealsValue.EnumerateObject())
        {
            // A seal name must have the 32 characters that SealId yields and a seal value the 64
            // hex characters of an HMAC-SHA256, or the whole record is dropped.
            if (seal.Value.GetString() is not { Length: 64 } mac || seal.Name.Length != 32)
            {
                return null;
            }

            seals[seal.Name] = mac;
        }

        return new Stored(new BrowserPairing(name, identity, created), keyHash, seals);
    }

    /// <summary>
    /// Rebuilds the entire file from Held, writing seals ordered by name so the same content always
    /// gives the same bytes.
    /// </summary>
    private bool TryWrite(Held held, out string problem)
    {
        using MemoryStream content = new();
        using (Utf8JsonWriter json = new(content, new JsonWriterOptions { Indented = true }))
        {
            json.WriteStartObject();
            json.WriteNumber("v", 1);
            json.WriteString("home", held.Home);
            json.WriteStartArray("pairings");

            foreach (Stored stored in held.Pairings)
            {
                json.WriteStartObject();
                json.WriteString("name", stored.Pairing.Id);
                json.WriteString("identity", stored.Pairing.Identity.Caller);
                json.WriteString("created", Timestamp(stored.Pairing.Created));
                json.WriteString(KeyField, stored.KeyHash);
                json.WriteStartObject("seals");

                foreach ((string seal, string mac) in stored.Seals.OrderBy(
                    pair => pair.Key, StringComparer.Ordinal))
                {
                    json.WriteString(seal, mac);
                }

                json.WriteEndObject();
                json.WriteEndObject();
            }

            json.WriteEndArray();
            json.WriteEndObject();
        }

        try
        {
            HomeFiles.Replace(Path, content.ToArray());
            problem = string.Empty;
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            problem = Path + " could not be written: " + exception.Message;
            return false;
        }
    }

    /// <summary>
    /// Sixteen random bytes give the 32 lowercase hex characters that Load requires.
    /// </summary>
    private static string NewHome() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));

    private static string Timestamp(DateTimeOffset at) =>
        at.UtcDateTime.ToString(_timestampFormat, CultureInfo.InvariantCulture);

    /// <summary>
    /// Drops the sub-second ticks: for example 1,234,567 ticks past a whole second become zero,
    /// leaving the UTC second itself.
    /// </summary>
    private static DateTimeOffset Truncated(DateTimeOffset now) =>
        new(now.UtcTicks - now.UtcTicks % TimeSpan.TicksPerSecond, TimeSpan.Zero);

    /// <summary>
    /// Missing and Garbled both let a writer start a fresh file; Unreadable stops every writer.
    /// </summary>
    private enum Loaded
    {
        Read,
        Missing,
        Garbled,
        Unreadable,
    }

    private sealed record Held(string Home, IReadOnlyList<Stored> Pairings);

    /// <summary>
    /// Seals maps a seal id to its hex HMAC; TryChange changes this dictionary in place before
    /// writing.
    /// </summary>
    private sealed record Stored(BrowserPairing Pairing, string KeyHash, Dictionary<string, string> Seals);
}
