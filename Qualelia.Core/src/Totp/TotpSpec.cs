/*
 * Turns a login's stored one-time password settings into a TotpSpec holding a decoded seed, hash
 * algorithm, code width and period, and computes codes from it. Read picks one source: a TOTP
 * Settings field (with TOTP Seed) wins, then a nonblank otp field, then the TimeOtp-* strings.
 * Each reader returns either a spec or null with a refusal message; null with a null refusal means
 * there was nothing to read. The readers share Parameters, Parameter and TryWhole for values and
 * Base32, Hex or Base64 for secrets. The spec owns its seed array, and after Dispose zeroes it,
 * Code throws.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;

namespace Qualelia.Core.Totp;

/// <summary>A one-time password definition KeeOtp would have computed from a login's OTP fields.</summary>
/// <remarks>
/// <para>A login's definition is read from KeePassXC's <c>TOTP Settings</c> and <c>TOTP Seed</c>, or
/// from <c>otp</c>, which holds either an URI or KeeOTP's own parameter listing, which the value
/// decides between.</para>
/// <para>The KeePass 2.x scheme's four <c>TimeOtp-*</c> strings remain a read-compatibility form.</para>
/// <para>Parsing refuses anything it cannot compute exactly the way a server would.</para>
/// <para>Dispose zeroes the seed.</para>
/// </remarks>
public sealed class TotpSpec : IDisposable
{
    /// <summary>KeeOtp's settings field.</summary>
    public const string OtpField = "otp";
    /// <summary>The fewest digits a code may have.</summary>
    public const int FewestDigits = 6;
    /// <summary>The most digits a numeric code may have.</summary>
    public const int MostDigits = 8;
    /// <summary>The digits of a Steam Guard code.</summary>
    public const int SteamDigits = 5;
    /// <summary>The longest period a code may have.</summary>
    public const int LongestPeriod = 24 * 60 * 60;

    private const string _keePass2Prefix = "TimeOtp-";
    private const string _scheme = "otpauth://";
    private const string _decimal = "0123456789";
    private const string _steam = "23456789BCDFGHJKMNPQRTVWXY";
    private const int _defaultDigits = 6;
    private const int _defaultPeriod = 30;
    private const string _schemeName = "otpauth:";
    private const string _steamEncoder = "steam";
    private const string _steamShortName = "S";
    private const string _legacySeed = "TOTP Seed";
    private const string _legacySettings = "TOTP Settings";

    // The otpauth:// parameters and the KeePass 2.x TimeOtp-* strings.
    private const string _uriSecret = "secret";
    private const string _uriAlgorithm = "algorithm";
    private const string _uriDigits = "digits";
    private const string _uriPeriod = "period";
    private const string _uriEncoder = "encoder";
    private const string _secret = "TimeOtp-Secret";
    private const string _secretHex = "TimeOtp-Secret-Hex";
    private const string _secretBase32 = "TimeOtp-Secret-Base32";
    private const string _secretBase64 = "TimeOtp-Secret-Base64";
    private const string _algorithm = "TimeOtp-Algorithm";
    private const string _length = "TimeOtp-Length";
    private const string _period = "TimeOtp-Period";

    /// <summary>The fields KeePassXC names for a login's one-time password.</summary>
    internal static IReadOnlyList<string> KeePassXcFields { get; } =
    [
        OtpField,
        _legacySeed,
        _legacySettings
    ];

    private const string _keeOtpKey = "key";
    private const string _keeOtpSize = "size";
    private const string _keeOtpStep = "step";
    private const string _keeOtpAlgorithm = "otpHashMode";
    private const string _keeOtpType = "type";

    /// <summary>
    /// Owned by this instance: every reader hands over a freshly decoded array, and Dispose zeroes
    /// this same array in place.
    /// </summary>
    private readonly byte[] _seed;
    /// <summary>
    /// Kept in whole seconds; the readers only build values from 1 to LongestPeriod, so Period is
    /// always positive.
    /// </summary>
    private readonly int _periodSeconds;
    private bool _disposed;

    private TotpSpec(byte[] seed, TotpAlgorithm algorithm, int digits, int periodSeconds, bool isSteam)
    {
        _seed = seed;
        _periodSeconds = periodSeconds;
        Algorithm = algorithm;
        Digits = digits;
        IsSteam = isSteam;
    }

    /// <summary>The hash function keeping the code.</summary>
    public TotpAlgorithm Algorithm { get; }
    /// <summary>How many characters the code has.</summary>
    public int Digits { get; }
    /// <summary>How long one code is valid.</summary>
    public TimeSpan Period => TimeSpan.FromSeconds(_periodSeconds);
    /// <summary>Whether the code is five characters of Steam Guard's alphabet rather than decimal digits.</summary>
    public bool IsSteam { get; }

    /// <summary>Whether every seed byte is zero, as it is after <see cref="Dispose"/>.</summary>
    internal bool SeedIsZeroed => _seed.All(value => value == 0);

    /// <summary>The code, and how long it stays valid, at <paramref name="clock"/>'s seconds.</summary>
    public TotpCode Code(TimeProvider clock)
    {
        // Reading the time from the provider lets a fixed clock pin down the code.
        ArgumentNullException.ThrowIfNull(clock);
        return Code(clock.GetUtcNow());
    }

    /// <summary>The code, and how long it stays valid, at <paramref name="at"/>'s whole seconds.</summary>
    /// <exception cref="ObjectDisposedException">The spec has been disposed.</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="at"/> is before the Unix epoch.</exception>
    public TotpCode Code(DateTimeOffset at)
    {
        // The disposed check comes first, so a zeroed seed is never used to compute a code.
        ObjectDisposedException.ThrowIf(_disposed, this);
        ArgumentOutOfRangeException.ThrowIfLessThan(at, DateTimeOffset.UnixEpoch);

        // Ticks since the epoch divided by the period's ticks give the counter. For example, a 30
        // s period is 300,000,000 ticks, and 59.9 s after the epoch is 599,000,000 ticks, which
        // gives counter 1; the integer division drops partial periods.
        long elapsed = at.UtcTicks - DateTimeOffset.UnixEpoch.UtcTicks;
        long period = Period.Ticks;
        Span<byte> counter = stackalloc byte[sizeof(long)];
        // The counter is an 8-byte big-endian number, as RFC 4226 and RFC 6238 define the moving
        // factor.
        BinaryPrimitives.WriteInt64BigEndian(counter, elapsed / period);

        // The longest MAC, HMAC-SHA-512's, is 64 bytes.
        Span<byte> mac = stackalloc byte[64];
        // The finally clears the MAC on the stack even when hashing or encoding throws.
        try
        {
            // The returned length is the MAC size: 20 bytes for SHA-1, 32 for SHA-256, 64 for
            // SHA-512.
            int length = Hmac(Algorithm, _seed, counter, mac);

            // Dynamic truncation: the low four bits of the last MAC byte give an offset from 0 to
            // 15, and offset plus four bytes ends no later than byte 19, so even the 20-byte SHA-1
            // MAC is long enough.
            int offset = mac[length - 1] & 0b00001111;
            // Masking the sign bit leaves a value from 0 to 2,147,483,647 for Encode to reduce.
            int truncated = BinaryPrimitives.ReadInt32BigEndian(mac.Slice(offset, sizeof(int))) & 0x7FFFFFFF;
            return new TotpCode(Encode(truncated), Remaining(Period, at));
        }
        finally
        {
            CryptographicOperations.ZeroMemory(mac);
        }
    }

    /// <summary>How long the <paramref name="period"/> that covers <paramref name="at"/> has left to run.</summary>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="period"/> is not positive, or <paramref name="at"/> is before the epoch.</exception>
    public static TimeSpan Remaining(TimeSpan period, DateTimeOffset at)
    {
        // A zero period would divide by zero below; a negative one would give a meaningless
        // remainder.
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(period, TimeSpan.Zero);
        ArgumentOutOfRangeException.ThrowIfLessThan(at, DateTimeOffset.UnixEpoch);
        long ticksPeriod = period.Ticks;
        // Example: with a 30 s period at 65 s after the epoch, 65 mod 30 is 5, so 25 s remain. At
        // exactly 60 s the remainder is 0 and the full 30 s is returned, so the result is never
        // zero.
        return TimeSpan.FromTicks(ticksPeriod - ((at.UtcTicks - DateTimeOffset.UnixEpoch.UtcTicks) % ticksPeriod));
    }

    /// <inheritdoc/>
    public override string ToString() =>
        IsSteam
            ? $"TOTP: Steam, {Digits} characters every {_periodSeconds} s"
            : $"TOTP: {Algorithm}, {Digits} digits every {_periodSeconds} s";

    /// <summary>Destroys the seed.</summary>
    public void Dispose()
    {
        // Repeated calls do nothing, so disposing twice is harmless.
        if (_disposed)
            return;
        CryptographicOperations.ZeroMemory(_seed);
        // The flag is set only after zeroing, and Code checks this flag.
        _disposed = true;
    }

    /// <summary>Whether a field named <paramref name="name"/> could hold a login's one-time password.</summary>
    public static bool IsSourceField(string name) =>
        string.Equals(name, OtpField, StringComparison.Ordinal)
        || string.Equals(name, _legacySeed, StringComparison.Ordinal)
        || string.Equals(name, _legacySettings, StringComparison.Ordinal)
        || name.StartsWith(_keePass2Prefix, StringComparison.Ordinal);

    /// <summary>Whether a login's mapping may hold a source field.</summary>
    internal static bool MayHold(Func<string, bool> holds)
    {
        ArgumentNullException.ThrowIfNull(holds);
        // Only the four TimeOtp secret names count, unlike IsSourceField's prefix match, so
        // TimeOtp-Algorithm, -Length or -Period alone does not make a login a candidate.
        return holds(OtpField) || holds(_legacySeed) || holds(_legacySettings)
            || _keePass2Secrets.Any(holds);
    }

    /// <summary>Reads the definition from a login's fields; the fields are neither changed nor removed.</summary>
    internal static TotpSpec? Read(Dictionary<string, string> fields, out string? refusal)
    {
        ArgumentNullException.ThrowIfNull(fields);

        // A missing seed becomes empty, so FromSettings always gets a non-null seed.
        string seed = fields.GetValueOrDefault(_legacySeed, string.Empty);
        // The mere presence of TOTP Settings decides the path; otp and the TimeOtp-* strings are
        // then ignored even when set. A nonblank otp that is neither a URI nor a key= listing goes
        // to FromUri, which refuses it.
        if (fields.TryGetValue(_legacySettings, out string? settings))
        {
            // Both empty: there is nothing to read.
            if (settings.Length == 0 && seed.Length == 0)
            {
                // A null spec with a null refusal means no definition, which differs from a
                // refused one.
                refusal = null;
                return null;
            }
            // An empty settings value with a seed reaches FromSettings, which reads it with the
            // defaults of 30 s and 6 digits; a nonempty settings value without a seed is refused
            // there unless it is a URI or key= listing.
            return FromSettings(settings, seed, out refusal);
        }

        // A nonempty value is read as an otpauth://totp/ URI unless it is KeeOtp's key= listing.
        if (fields.TryGetValue(OtpField, out string? otp) && !string.IsNullOrWhiteSpace(otp))
            return IsUri(otp) || !IsKeeOtp(otp) ? FromUri(otp, out refusal) : FromKeeOtp(otp, OtpField, out refusal);

        // Reached when there is no settings field and otp is absent or blank; this returns null
        // with no refusal when no TimeOtp secret string is set either.
        return FromKeePass2(fields, out refusal);
    }

    /// <summary>Parses an <c>otpauth://totp/</c> URI.</summary>
    /// <remarks>
    /// The scheme and type are matched case-insensitively, the <c>secret</c> parameter
    /// is mandatory and its absence refuses, an absent issuer is tolerated, the parameters are read
    /// case-sensitively, every value is unescaped — a <c>+</c> stays a <c>+</c> — and a fragment is
    /// discarded.
    /// </remarks>
    internal static TotpSpec? FromUri(string uri, out string? refusal) => FromUri(uri, OtpField, out refusal);

    /// <summary>
    /// field only names the source in refusal messages, so one parser serves both otp and TOTP
    /// Settings.
    /// </summary>
    private static TotpSpec? FromUri(string uri, string field, out string? refusal)
    {
        ArgumentNullException.ThrowIfNull(uri);
        // Trimming lets surrounding whitespace through; the scheme is matched case-insensitively.
        ReadOnlySpan<char> text = uri.Trim();
        if (!text.StartsWith(_scheme, StringComparison.OrdinalIgnoreCase))
            return Refuse(out refusal, "The " + field + " field is not an otpauth://totp/ URI.");

        text = text[_scheme.Length..];
        // A fragment is discarded.
        int fragment = text.IndexOf('#');
        // The fragment goes first, so a '?' inside it cannot start the query.
        if (fragment >= 0)
            text = text[..fragment];
        // The query follows the first '?'.
        int query = text.IndexOf('?');
        // The path is type and label: "totp/Example:alice" has type "totp", and a path without '/'
        // is all type.
        ReadOnlySpan<char> path = query < 0 ? text : text[..query];
        ReadOnlySpan<char> parameters = query < 0 ? [] : text[(query + 1)..];
        int typeEnd = path.IndexOf('/');
        ReadOnlySpan<char> type = typeEnd < 0 ? path : path[..typeEnd];

        // A counter-based type gets its own message instead of the generic not-a-URI refusal.
        if (type.Equals("hotp", StringComparison.OrdinalIgnoreCase))
            return Refuse(out refusal, "The " + field + " field holds a counter-based HOTP, which qualelia does not compute.");
        if (!type.Equals("totp", StringComparison.OrdinalIgnoreCase))
            return Refuse(out refusal, "The " + field + " field is not an otpauth://totp/ URI.");

        // The dictionary holds ranges into parameters rather than copied values, so the secret
        // never becomes a string.
        Dictionary<string, Range>? given = Parameters(parameters, _uriParameters, field, out refusal);
        if (given == null)
            return null;

        // A blank secret is refused just like an absent one; this check runs on the still-escaped
        // text.
        if (!given.TryGetValue(_uriSecret, out Range secret) || parameters[secret].IsWhiteSpace())
            return Refuse(out refusal, "The " + field + " field has no secret.");

        // Named maps an absent or empty algorithm to SHA1 and anything unknown to null.
        TotpAlgorithm? algorithm = Named(Parameter(parameters, given, _uriAlgorithm));
        if (algorithm == null)
            return Refuse(out refusal, "The " + field + " field's algorithm must be SHA1, SHA256 or SHA512.");

        // The unescaped encoder is matched ordinally, so "Steam" is refused; absent or empty means
        // plain decimal.
        bool? steam = Parameter(parameters, given, _uriEncoder) switch
        {
            null or "" => false,
            _steamEncoder => true,
            _ => null
        };
        if (steam == null)
            return Refuse(out refusal, "The " + field + " field's encoder must be steam, the only one qualelia computes.");

        string? digits = Parameter(parameters, given, _uriDigits);
        int width;
        if (steam.Value)
        {
            // Under the steam encoder the digits parameter must be given and equal 5, because an
            // absent value counts as a refusal here instead of taking a default.
            if (digits == null || !TryWhole(digits, SteamDigits, SteamDigits, SteamDigits, out width))
                return Refuse(out refusal, "The " + field + " field's digits must be 5 for Steam.");
        }
        else if (!TryWhole(digits, _defaultDigits, FewestDigits, MostDigits, out width))
        {
            // Without steam, absent digits default to 6, and any given value must parse to 6, 7 or
            // 8.
            return Refuse(out refusal, "The " + field + " field's digits must be 6, 7 or 8.");
        }
        if (!TryWhole(Parameter(parameters, given, _uriPeriod), _defaultPeriod, 1, LongestPeriod, out int period))
            return Refuse(out refusal, "The " + field + " field's period must be a whole number of seconds from 1 to " + LongestPeriod + ".");
        // The steam encoder takes only the 30 s default period, so any other valid period is
        // refused here.
        if (steam.Value && period != _defaultPeriod)
            return Refuse(out refusal, "The " + field + " field gives Steam a period other than 30 seconds.");

        // The secret is decoded last, so a definition refused for any other parameter never
        // allocates key bytes.
        byte[]? key = UriSecret(parameters[secret]);
        if (key == null)
            return Refuse(out refusal, "The " + field + " field's secret is not base32.");
        refusal = null;
        // The key array passes to the spec, which zeroes it on Dispose.
        return new TotpSpec(key, algorithm.Value, width, period, steam.Value);
    }

    /// <summary>Decodes an otpauth:// secret.</summary>
    /// <remarks>The value is unescaped, then decoded as base32; the unescaped text is cleared after use.</remarks>
    private static byte[]? UriSecret(ReadOnlySpan<char> escaped)
    {
        // Unescaping never lengthens text, so a buffer as long as the escaped text is enough.
        char[] text = new char[escaped.Length];
        try
        {
            // A failed unescape refuses the secret instead of throwing.
            if (!Uri.TryUnescapeDataString(escaped, text, out int length))
                return null;
            // Only the unescaped length is decoded; the rest of the buffer is still zero.
            return Base32(text.AsSpan(0, length));
        }
        finally
        {
            // The cleared plain-text secret includes the case where Base32 throws.
            Array.Clear(text);
        }
    }

    /// <summary>Finds the known parameters of a query or a KeeOtp listing.</summary>
    /// <remarks>Unknown names are ignored; a known name given more than once is refused.</remarks>
    private static Dictionary<string, Range>? Parameters(ReadOnlySpan<char> query, string[] known, string field, out string? refusal)
    {
        // Keys are the canonical names returned by Known, matched ordinally.
        var given = new Dictionary<string, Range>(StringComparer.Ordinal);
        // Empty pairs, as in "a=1&&b=2", yield an empty name that matches nothing and are skipped.
        foreach (Range pair in query.Split('&'))
        {
            (int start, int length) = pair.GetOffsetAndLength(query.Length);
            // The offset is relative to query, so the stored ranges index query directly.
            ReadOnlySpan<char> text = query.Slice(start, length);
            int equal = text.IndexOf('=');
            // One past the pair, where the value of a parameter written bare is empty.
            int end = start + length;
            // The name ends at the first '=', and later '=' signs belong to the value:
            // "secret=MZXW6===" has the value "MZXW6===".
            string? name = Known(equal < 0 ? text : text[..equal], known);
            if (name == null)
                continue;
            // A bare name stores an empty range. Parameter then returns "": an empty algorithm
            // means SHA1, an empty encoder means decimal, and an empty digits or period fails
            // TryWhole's parse and is refused.
            if (!given.TryAdd(name, equal < 0 ? new Range(end, end) : new Range(start + equal + 1, end)))
            {
                // Any repeat is refused, even when both values are equal.
                refusal = $"The {field} field gives its {name} more than once.";
                return null;
            }
        }

        refusal = null;
        return given;
    }

    private static string? Known(ReadOnlySpan<char> name, string[] known)
    {
        // Returning the candidate, not the slice, gives the dictionary the constant name as its
        // key.
        foreach (string candidate in known)
            if (name.Equals(candidate, StringComparison.Ordinal))
                return candidate;
        return null;
    }

    /// <summary>
    /// Absent gives null while a bare name gives "", which the callers treat differently.
    /// </summary>
    private static string? Parameter(ReadOnlySpan<char> query, Dictionary<string, Range> given, string name) =>
        given.TryGetValue(name, out Range slice)
            ? Uri.UnescapeDataString(query[slice])
            : null;

    private static TotpAlgorithm? Named(string? name) =>
        name switch
        {
            null or "" => TotpAlgorithm.Sha1,
            _ when name.Equals("SHA1", StringComparison.OrdinalIgnoreCase) => TotpAlgorithm.Sha1,
            _ when name.Equals("SHA256", StringComparison.OrdinalIgnoreCase) => TotpAlgorithm.Sha256,
            _ when name.Equals("SHA512", StringComparison.OrdinalIgnoreCase) => TotpAlgorithm.Sha512,
            _ => null
        };

    /// <summary>
    /// Only the "otpauth:" prefix is checked, so "otpauth:foo" is routed to FromUri, which then
    /// refuses it for lacking "//".
    /// </summary>
    private static bool IsUri(string text) =>
        text.TrimStart().AsSpan().StartsWith(_schemeName, StringComparison.OrdinalIgnoreCase);

    /// <summary>Whether <paramref name="text"/> is KeeOtp's parameter listing rather than an URI.</summary>
    private static bool IsKeeOtp(string text)
    {
        ReadOnlySpan<char> listing = text.AsSpan().Trim();
        foreach (Range pair in listing.Split('&'))
        {
            ReadOnlySpan<char> span = listing[pair];
            int equal = span.IndexOf('=');
            // Any pair whose name is exactly "key" counts, with or without a value; "Key=" does
            // not.
            if (span[..(equal < 0 ? span.Length : equal)].Equals(_keeOtpKey, StringComparison.Ordinal))
                return true;
        }
        return false;
    }

    /// <summary>A field's value, or null when it is absent or empty.</summary>
    private static string? Given(Dictionary<string, string> fields, string name) =>
        fields.TryGetValue(name, out string? text) && text.Length > 0 ? text : null;

    private static bool TryWhole(string? text, int absent, int least, int most, out int value)
    {
        // Null means absent and takes the default without a range check, so callers pass defaults
        // inside the range.
        if (text == null)
        {
            value = absent;
            return true;
        }
        // NumberStyles.None admits only digits after trimming, so "+6", "6.0" and "" all fail, and
        // the parsed value must lie from least to most inclusive.
        return int.TryParse(text.Trim(), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out value)
            && value >= least && value <= most;
    }

    /// <summary>
    /// Any value other than Sha256 or Sha512 is hashed as SHA-1; the 64-byte mac buffer fits all
    /// three.
    /// </summary>
    private static int Hmac(TotpAlgorithm algorithm, ReadOnlySpan<byte> key, ReadOnlySpan<byte> message, Span<byte> mac) =>
        algorithm switch
        {
            TotpAlgorithm.Sha256 => HMACSHA256.HashData(key, message, mac),
            TotpAlgorithm.Sha512 => HMACSHA512.HashData(key, message, mac),
            _ => HMACSHA1.HashData(key, message, mac)
        };

    /// <summary>Decodes base32.</summary>
    /// <remarks>
    /// Case-insensitive, blanks ignored, RFC 4648's alphabet; padding may only come last, and a
    /// length no encoding yields is refused.
    /// </remarks>
    internal static byte[]? Base32(ReadOnlySpan<char> text)
    {
        // The first pass validates and counts symbols before anything is allocated.
        int count = 0;
        bool padded = false;
        foreach (char c in text)
        {
            switch (c)
            {
                case ' ':
                    // Only the space character is skipped; a tab or newline has no symbol value
                    // and refuses the text.
                    break;
                case '=':
                    // Padding may repeat, but any symbol after it refuses the text.
                    padded = true;
                    break;
                default:
                    if (padded || Base32Value(c) < 0)
                        return null;
                    count++;
                    break;
            }
        }
        // Whole bytes encode to 8n/5 symbols rounded up (1 byte gives 2, 2 give 4, 3 give 5, 4
        // give 7, 5 give 8), so remainders 1, 3 and 6 never occur; zero symbols is refused, so an
        // empty key is never built.
        if (count == 0 || count % 8 is 1 or 3 or 6)
            return null;

        // Trailing bits are dropped: 7 symbols carry 35 bits, which make 4 bytes, and 3 bits are
        // left over.
        byte[] bytes = new byte[count * 5 / 8];
        // buffer holds under 8 pending bits before each shift, so it never exceeds 13 bits.
        int buffer = 0, bits = 0, written = 0;
        foreach (char c in text)
        {
            int value = Base32Value(c);
            // Spaces and padding are skipped; the first pass has already refused every other
            // invalid character.
            if (value < 0)
                continue;

            buffer = (buffer << 5) | value;
            bits += 5;
            if (bits >= 8)
            {
                bits -= 8;
                bytes[written++] = (byte)(buffer >> bits);
                // Masking keeps only the bits not yet written.
                buffer &= (1 << bits) - 1;
            }
        }
        return bytes;
    }

    /// <summary>
    /// Letters of either case map to 0 to 25, digits 2 to 7 to 26 to 31, and anything else to -1.
    /// </summary>
    private static int Base32Value(char c) =>
        c switch
        {
            >= 'A' and <= 'Z' => c - 'A',
            >= 'a' and <= 'z' => c - 'a',
            >= '2' and <= '7' => c - '2' + 26,
            _ => -1
        };

    /// <summary>Decodes hex, skipping blanks; anything that is not whole hex pairs is refused.</summary>
    /// <remarks>The blank-free copy of the text is cleared after use.</remarks>
    private static byte[]? Hex(ReadOnlySpan<char> text)
    {
        char[] copy = new char[text.Length];
        try
        {
            int count = 0;
            foreach (char c in text)
            {
                if (c != ' ')
                    copy[count++] = c;
            }
            // An empty text or an odd count of hex characters is refused before decoding.
            if (count == 0 || count % 2 != 0)
                return null;

            byte[] bytes = new byte[count / 2];
            // Characters that are not hex digits make the status something other than Done.
            if (Convert.FromHexString(copy.AsSpan(..count), bytes, out _, out _) == OperationStatus.Done)
                return bytes;
            // Bytes decoded before the failure are zeroed before being dropped.
            CryptographicOperations.ZeroMemory(bytes);
            return null;
        }
        finally
        {
            Array.Clear(copy);
        }
    }

    /// <summary>Decodes base64; an invalid or empty value is refused.</summary>
    private static byte[]? Base64(ReadOnlySpan<char> text)
    {
        // Every 4 characters decode to at most 3 bytes, so rounding the length up to a multiple of
        // 4 covers the output: 8 characters give room for 6 bytes.
        byte[] bytes = new byte[(text.Length + 3) / 4 * 3];
        try
        {
            // A decode that yields no bytes, such as empty or all-whitespace text, is refused like
            // invalid text.
            if (!Convert.TryFromBase64Chars(text, bytes, out int length) || length <= 0)
                return null;
            // Only this exact-length copy leaves the method; the scratch buffer is zeroed in the
            // finally.
            return bytes.AsSpan(..length).ToArray();
        }
        finally
        {
            CryptographicOperations.ZeroMemory(bytes);
        }
    }

    /// <summary>Reads the KeePass 2.x <c>TimeOtp-*</c> strings.</summary>
    internal static TotpSpec? FromKeePass2(Dictionary<string, string> fields, out string? refusal)
    {
        ArgumentNullException.ThrowIfNull(fields);

        string? field = null;
        // Given treats empty strings as absent, so exactly one nonempty secret string may be set;
        // two are refused even when they agree.
        foreach (string name in _keePass2Secrets)
        {
            if (Given(fields, name) is null)
                continue;
            if (field != null)
            {
                refusal = "The item has more than one " + _secret + " field.";
                return null;
            }
            field = name;
        }
        // Without a secret, the algorithm, length and period strings are ignored and nothing is
        // read.
        if (field == null)
        {
            refusal = null;
            return null;
        }

        // Absent or empty means HMAC-SHA-1; the names match case-insensitively.
        TotpAlgorithm? algorithm = (Given(fields, _algorithm)) switch
        {
            null => TotpAlgorithm.Sha1,
            var value when value.Equals("HMAC-SHA-1", StringComparison.OrdinalIgnoreCase) => TotpAlgorithm.Sha1,
            var value when value.Equals("HMAC-SHA-256", StringComparison.OrdinalIgnoreCase) => TotpAlgorithm.Sha256,
            var value when value.Equals("HMAC-SHA-512", StringComparison.OrdinalIgnoreCase) => TotpAlgorithm.Sha512,
            _ => null
        };
        if (algorithm == null)
        {
            refusal = _algorithm + " must be HMAC-SHA-1, HMAC-SHA-256 or HMAC-SHA-512.";
            return null;
        }
        // Empty length or period strings count as absent and take 6 digits and 30 s.
        if (!TryWhole(Given(fields, _length), _defaultDigits, FewestDigits, MostDigits, out int length))
        {
            refusal = _length + " must be 6, 7 or 8.";
            return null;
        }
        if (!TryWhole(Given(fields, _period), _defaultPeriod, 1, LongestPeriod, out int period))
        {
            refusal = _period + " must be a whole number of seconds from 1 to " + LongestPeriod + ".";
            return null;
        }
        // Present and nonempty, because the loop picked it through Given.
        string text = fields[field];
        (byte[]? secret, var form) = field switch
        {
            _secretHex => (Hex(text.AsSpan()), "hex"),
            _secretBase32 => (Base32(text.AsSpan()), "base32"),
            _secretBase64 => (Base64(text.AsSpan()), "base64"),
            _ => (Encoding.UTF8.GetBytes(text), "UTF-8")
        };
        // Only the hex, base32 and base64 forms can fail; the plain secret is taken as its UTF-8
        // bytes.
        if (secret is null)
        {
            refusal = field + " is not " + form + ".";
            return null;
        }
        refusal = null;
        // This form never sets the steam encoder.
        return new TotpSpec(secret, algorithm.Value, length, period, false);
    }

    /// <summary>Decodes a login's <c>TOTP Settings</c> and <c>TOTP Seed</c>.</summary>
    internal static TotpSpec? FromSettings(string settings, string seed, out string? refusal)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(seed);

        // A URI or key= listing wins, and the seed is then ignored.
        if (IsUri(settings))
            return FromUri(settings, _legacySettings, out refusal);

        // A key= listing is KeeOtp's own form.
        if (IsKeeOtp(settings))
            return FromKeeOtp(settings, _legacySettings, out refusal);

        // Only the period;digits forms and blank settings need the seed.
        if (string.IsNullOrWhiteSpace(seed))
            return Refuse(out refusal, "The " + _legacySettings + " field has no " + _legacySeed + ".");

        // Only the first two parts are read, so "30;6;x" reads as "30;6".
        string[] fields = settings.Split(';');
        int period = _defaultPeriod;
        int digits = _defaultDigits;
        bool steam = false;

        // "S" is matched case-sensitively in the second part: "30;S" and ";S" both give the steam
        // encoder.
        if (fields.Length >= 2 && fields[1] == _steamShortName)
        {
            // A blank first part is accepted; otherwise it must parse to exactly 30, since least
            // and most are both 30.
            if (!string.IsNullOrWhiteSpace(fields[0]) && !TryWhole(fields[0], _defaultPeriod, _defaultPeriod, _defaultPeriod, out _))
                return Refuse(out refusal, "The " + _legacySettings + " field gives Steam a period other than 30 seconds.");
            digits = SteamDigits;
            steam = true;
        }
        else if (fields.Length >= 2)
        {
            // "60;8" gives 60 s and 8 digits. An empty part is "", not null, so ";6" fails the
            // parse and is refused.
            if (!TryWhole(fields[0], _defaultPeriod, 1, LongestPeriod, out period))
                return Refuse(out refusal, "The " + _legacySettings + " field's period must be a whole number of seconds from 1 to " + LongestPeriod + ".");
            if (!TryWhole(fields[1], _defaultDigits, FewestDigits, MostDigits, out digits))
                return Refuse(out refusal, "The " + _legacySettings + " field's digits must be 6, 7 or 8.");
        }
        else if (!string.IsNullOrWhiteSpace(settings))
        {
            // A single nonblank part such as "30" is refused, while blank settings fall through
            // with 30 s and 6 digits.
            return Refuse(out refusal, "The " + _legacySettings + " field is not period;digits, period;S, an otpauth://totp/ URI or KeeOTP's key= form.");
        }

        byte[]? key = Base32(seed.AsSpan());
        if (key == null)
            return Refuse(out refusal, "The " + _legacySeed + " field is not base32.");

        refusal = null;
        // This form always hashes with SHA-1.
        return new TotpSpec(key, TotpAlgorithm.Sha1, digits, period, steam);
    }

    private static readonly string[] _uriParameters =
    [
        _uriSecret, _uriAlgorithm, _uriDigits, _uriPeriod, _uriEncoder
    ];

    // KeeOtp's listing keys, read case-sensitively.
    private static readonly string[] _keeOtpParameters =
    [
        _keeOtpKey, _keeOtpSize, _keeOtpStep, _keeOtpAlgorithm, _keeOtpType
    ];

    /// <summary>
    /// Shared by FromKeePass2's one-secret check and MayHold.
    /// </summary>
    private static readonly string[] _keePass2Secrets =
    [
        _secret, _secretHex, _secretBase32, _secretBase64
    ];

    internal static TotpSpec? FromKeeOtp(string text, string field, out string? refusal)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentNullException.ThrowIfNull(field);

        // Trimmed like a URI, so surrounding whitespace does not reach the first or last pair.
        ReadOnlySpan<char> listing = text.Trim();
        // Unknown keys are ignored and a repeated known key is refused, as for URI parameters.
        Dictionary<string, Range>? given = Parameters(listing, _keeOtpParameters, field, out refusal);
        if (given == null)
            return null;

        // An absent key is refused, as is a blank one.
        if (!given.TryGetValue(_keeOtpKey, out Range key) || listing[key].IsWhiteSpace())
            return Refuse(out refusal, "The " + field + " field has no key.");

        // type is optional; absent or empty means totp, and the match is case-insensitive.
        string? type = Parameter(listing, given, _keeOtpType);
        if (string.Equals(type, "hotp", StringComparison.OrdinalIgnoreCase))
            return Refuse(out refusal, "The " + field + " field holds a counter-based HOTP, which qualelia does not compute.");
        if (type is not (null or "") && !type.Equals("totp", StringComparison.OrdinalIgnoreCase))
            return Refuse(out refusal, "The " + field + " field's type must be totp.");

        if (Named(Parameter(listing, given, _keeOtpAlgorithm)) is not TotpAlgorithm algorithm)
            return Refuse(out refusal, "The " + field + " field's otpHashMode must be SHA1, SHA256 or SHA512.");
        // size accepts 6 to 8, with 6 when absent.
        if (!TryWhole(Parameter(listing, given, _keeOtpSize), _defaultDigits, FewestDigits, MostDigits, out int digits))
            return Refuse(out refusal, "The " + field + " field's size must be 6, 7 or 8.");
        if (!TryWhole(Parameter(listing, given, _keeOtpStep), _defaultPeriod, 1, LongestPeriod, out int period))
            return Refuse(out refusal, "The " + field + " field's step must be a whole number of seconds from 1 to " + LongestPeriod + ".");

        // The key is unescaped and then decoded as base32, as a URI secret is.
        byte[]? secret = UriSecret(listing[given[_keeOtpKey]]);
        if (secret == null)
            return Refuse(out refusal, "The " + field + " field's key is not base32.");

        refusal = null;
        // This listing has no encoder, so the result is always decimal.
        return new TotpSpec(secret, algorithm, digits, period, false);
    }

    /// <summary>
    /// Returning null lets each reader refuse and return in a single statement.
    /// </summary>
    private static TotpSpec? Refuse(out string refusal, string reason)
    {
        refusal = reason;
        return null;
    }

    /// <summary>
    /// Digits are taken least significant first. In decimal they fill from the right, giving the
    /// value mod 10 to the power Digits with leading zeros: 1,234,567,890 at 6 digits gives
    /// "567890". IsSteam fills from the left, so 27 yields indices 1, 1, 0, 0, 0 into the
    /// 26-character alphabet.
    /// </summary>
    private string Encode(int truncated)
    {
        string alphabet = IsSteam ? _steam : _decimal;
        // Digits is at most 8, so the stack buffer stays small.
        Span<char> text = stackalloc char[Digits];
        for (int index = 0; index < Digits; index++)
        {
            text[IsSteam ? index : Digits - 1 - index] = alphabet[truncated % alphabet.Length];
            truncated /= alphabet.Length;
        }
        return new string(text);
    }
}
