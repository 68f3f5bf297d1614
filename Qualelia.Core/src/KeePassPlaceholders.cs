/*
 * Finds placeholders and escaped braces in an entry value with one scanner, Scan, which the checks
 * and the filler all share, and fills values in from the entry's fields. Scan pairs braces once
 * through MatchedBraces and reads tokens left to right in Tokens. It then marks every token that
 * lies inside braces holding another brace as refused. Fill hands a lazily read field set to one
 * Filling, which replaces each placeholder by its field's value, itself filled in recursively.
 * Filling caches finished fields, tracks fields still open to catch loops, and counts levels
 * against MaximumDepth and characters against MaximumLength. The first refusal stops the whole
 * fill and is kept as its reason.
 */
using System.Text;

namespace Qualelia.Core;

// ReSharper disable once InvalidXmlDocComment
/// <summary>What keepass's placeholder syntax says of a value held in a kdbx entry.</summary>
public static class KeePassPlaceholders
{
    /// <summary>How many levels of placeholder one fill may expand.</summary>
    public const int MaximumDepth = 10;

    /// <summary>How many characters one fill may assemble.</summary>
    public const int MaximumLength = 1_048_576;

    /// <summary>
    /// Matched case-sensitively right after an open brace in Tokens and Groups, but
    /// case-insensitively in Classify.
    /// </summary>
    private const string _named = "S:";
    /// <summary>
    /// Shown in place of a field name whenever the given fields lack that field, so such a name
    /// itself is never shown.
    /// </summary>
    private const string _namedShown = "{S:…}";

    private const string _dateTime = "DT_";
    /// <summary>
    /// Every date-time spelling outside the fixed list, such as {DT_FOO}, is shown under this one
    /// name.
    /// </summary>
    private const string _dateTimeShown = "{DT_…}";

    /// <summary>
    /// An escape spells a brace as a backslash and then the brace; Text drops the backslashes when
    /// it fills one in.
    /// </summary>
    private const string _escapeOpen = "\\{";
    private const string _escapeClose = "\\}";

    // Why a placeholder could not be filled in.
    private const string _notFilled = "qualelia does not fill in";
    private const string _neverReleased = "names a field qualelia never releases";
    private const string _noField = "names no field of its item";
    private const string _loops = "leads back to itself";
    /// <summary>
    /// Must agree with MaximumDepth, and the next message with MaximumLength, which is 1024 × 1024
    /// characters.
    /// </summary>
    private const string _deep = "nests more than 10 deep";
    private const string _long = "fills it past 1 MiB";
    private const string _differs = "KeePassXC 2.7 and 2.8 fill in differently inside braces that name no placeholder";

    /// <summary>
    /// Finds whichever brace, open or close, comes next after an open brace.
    /// </summary>
    private static readonly char[] _braces = ['{', '}'];

    /// <summary>
    /// Keywords are matched without regard to case; the keyword's own spelling here is what Shown
    /// returns, paired with the field it is filled from.
    /// </summary>
    private static readonly KeyValuePair<string, string>[] _fills =
    [
        new("TITLE", "Title"),
        new("USERNAME", "UserName"),
        new("PASSWORD", "Password"),
        new("URL", "URL"),
        new("NOTES", "Notes"),
    ];

    // Placeholders keepass knows that are not filled in here.
    private static readonly string[] _unfilled =
    [
        "UUID",
        "TOTP",
        "TIMEOTP",
        "DB_DIR",
        "DT_SIMPLE",
        "DT_YEAR",
        "DT_MONTH",
        "DT_DAY",
        "DT_HOUR",
        "DT_MINUTE",
        "DT_SECOND",
        "DT_UTC_SIMPLE",
        "DT_UTC_YEAR",
        "DT_UTC_MONTH",
        "DT_UTC_DAY",
        "DT_UTC_HOUR",
        "DT_UTC_MINUTE",
        "DT_UTC_SECOND",
    ];

    /// <summary>
    /// Inner text beginning with any of these, in any case, is refused and shown as the prefix with
    /// an ellipsis, such as {REF:…}.
    /// </summary>
    private static readonly string[] _unfilledPrefixes = ["REF:", "URL:", "T-CONV:", "T-REPLACE-RX:"];

    // How an escaped brace is shown where it is refused.
    private static readonly Placeholder _escape =
        new(@"\{…\}", Field: null);

    /// <summary>A held value holds at least one placeholder or escaped brace.</summary>
    internal static bool Holds(string value)
    {
        ArgumentNullException.ThrowIfNull(value);
        // Any token counts, refused placeholders and escapes included.
        return Scan(value).Any();
    }

    /// <summary>A held value holds at least one placeholder rather than only escaped braces.</summary>
    internal static bool HoldsPlaceholder(string value)
    {
        ArgumentNullException.ThrowIfNull(value);
        // Only a text that is one escape as a whole yields a token without a Placeholder; a
        // {\{…\}} brace is turned into the refused escape placeholder by Scan and so counts here.
        return Scan(value).Any(token => token.Placeholder is not null);
    }

    /// <summary>
    /// Fills in a held value the way keepass fills a field in, every reference in it replaced by what
    /// it names, and says why not when one could not be given.
    /// </summary>
    internal static PlaceholderFill Fill(string value, Func<PlaceholderFields> fields)
    {
        ArgumentNullException.ThrowIfNull(value);
        ArgumentNullException.ThrowIfNull(fields);
        // One Filling per call, so the cache, the open set and the parts start empty, and the
        // fields are read at most once, only when a placeholder names a field.
        var filling = new Filling(fields);
        // Level 1 is the value itself; each field it reaches is filled one level deeper.
        var filled = filling.Text(value, 1);
        // A null result always comes from Refuse, so Refusal is set.
        if (filled is null)
            return PlaceholderFill.Refused(filling.Refusal);

        // Parts holds each distinct non-empty field value filled along the way, innermost first.
        return PlaceholderFill.Filled(filled.Text, filling.Parts);
    }

    /// <summary>
    /// Names the placeholders a value planted under <paramref name="field"/> holds, given the fields
    /// <paramref name="held"/>, or the first one that could not be filled in: one refused outright,
    /// one naming no field that is given, or one naming <paramref name="field"/> itself.
    /// </summary>
    internal static PlantedPlaceholders Planted(
        string value,
        IEnumerable<string> held,
        string? field = null)
    {
        ArgumentNullException.ThrowIfNull(value);
        ArgumentNullException.ThrowIfNull(held);
        // Only placeholders written in value itself are checked; what the named fields hold is
        // never scanned, so loops through other fields are not caught here.
        var fields = PlaceholderFields.Named(held);
        var named = new List<string>();
        foreach (var placeholder in Scan(value).Select(token => token.Placeholder).OfType<Placeholder>())
        {
            var shown = placeholder.Shown(fields);
            // Checks run in order: a refusal from scanning, then no field to fill from, then an
            // unreadable field, then a reference to the field the value is planted under;
            // {S:Notes} planted under a readable Notes gives _loops.
            var refused = placeholder.Refused
                          ?? (placeholder.Field is not { } referenced
                              ? _notFilled
                              : fields.Value(referenced) is null
                                  ? Unreadable(referenced, fields)
                                  : string.Equals(referenced, field, StringComparison.Ordinal)
                                      ? _loops
                                      : null);
            if (refused is not null)
                return new PlantedPlaceholders(named, new PlaceholderRefusal(shown, refused));

            // A placeholder written twice is listed once, where it first appears.
            if (!named.Contains(shown))
                named.Add(shown);
        }

        return new PlantedPlaceholders(named, null);
    }

    /// <summary>A held value names the field through keepass's <c>{S:FIELD}</c>.</summary>
    internal static bool Names(string value, string field)
    {
        ArgumentNullException.ThrowIfNull(value);
        ArgumentNullException.ThrowIfNull(field);
        // Only {S:…} references have no Keyword, so {TITLE} never matches even though it fills in
        // the same field; the comparison is case-sensitive.
        return Scan(value).Any(token =>
            token.Placeholder is { Keyword: null } named
            && string.Equals(named.Field, field, StringComparison.Ordinal));
    }

    // ---------------------------------------------------------------------
    //  One pass over the text, reading where keepass's tokenizer reads.
    // ---------------------------------------------------------------------

    /// <summary>
    /// The escaped braces and placeholders held in the text, each with its position, in order.
    /// A placeholder inside braces that hold another brace is refused.
    /// </summary>
    private static IEnumerable<Token> Scan(string text)
    {
        // Every placeholder and every escape contains an open brace.
        if (text.IndexOf('{', StringComparison.Ordinal) < 0)
            yield break;

        // A text that is one escaped brace as a whole holds nothing else.
        if (Escaped(text))
        {
            // The token spans the whole text, backslashes included, and carries no placeholder.
            yield return new Token(0, text.Length - 1, null);
            yield break;
        }

        // Pairs every brace once, so Tokens and Groups share the same matching.
        var matched = new MatchedBraces(text);
        // Groups come in order and never overlap; in {A{TITLE}B} the {TITLE} token lies inside the
        // group from 0 to 10 and is refused.
        var groups = Groups(text, matched);
        // Moves only forward, since tokens come in rising order.
        var group = 0;
        foreach (var token in Tokens(text, matched))
        {
            // KeePassXC 2.7 and 2.8 differ over what lies inside braces that hold another brace.
            while (group < groups.Count && groups[group].Close < token.Open)
                group++;
            // A token without a placeholder takes the escape placeholder so that it can carry the
            // refusal.
            yield return group < groups.Count && groups[group].Open < token.Open
                ? token with { Placeholder = (token.Placeholder ?? _escape) with { Refused = _differs } }
                : token;
        }
    }

    private static IEnumerable<Token> Tokens(string text, MatchedBraces matched)
    {
        // Each pass starts at an open brace and moves open forward, so the loop ends.
        var open = text.IndexOf('{', StringComparison.Ordinal);
        while (open >= 0)
        {
            // A brace holding keepass's escape syntax is taken as one escaped brace.
            if (EscapeInside(text, open, matched) is { } escape)
            {
                // The token starts after the outer brace, inside the group that brace opens, so
                // Scan always turns it into a refused escape.
                yield return new Token(open + 1, escape - 1, null);
                open = text.IndexOf('{', escape + 1);
                continue;
            }

            // An {S:…} takes the whole span to its matching brace, so the field name may itself
            // hold braces.
            if (Named(text, open)
                && matched.Close(open) is { } end)
            {
                // The field name is everything between S: and the close, so {S:Pin} names Pin.
                yield return new Token(open, end, new Placeholder(null, text[(open + 1 + _named.Length)..end]));
                open = text.IndexOf('{', end + 1);
                continue;
            }

            // With no later brace, nothing further can close a placeholder.
            var next = text.IndexOfAny(_braces, open + 1);
            if (next < 0)
                yield break;

            if (text[next] == '{')
            {
                // A prefix form such as {REF:x{y}} is reported up to the inner brace, provided
                // some close brace follows anywhere later.
                if (Prefixed(text[(open + 1)..next]) is { } doubled
                    && text.IndexOf('}', next + 1) >= 0)
                {
                    yield return new Token(open, next - 1, doubled);
                }

                // Read on from the inner brace.
                open = next;
                continue;
            }

            // Unknown inner text such as {hello} yields no token and is left in the text as
            // written.
            if (Classify(text[(open + 1)..next]) is { } held)
                yield return new Token(open, next, held);

            // Read on from the next open brace after this close.
            open = text.IndexOf('{', next + 1);
        }
    }

    private static List<(int Open, int Close)> Groups(string text, MatchedBraces matched)
    {
        var groups = new List<(int Open, int Close)>();
        var open = text.IndexOf('{', StringComparison.Ordinal);
        while (open >= 0)
        {
            // A group needs a matched close and another open brace before that close, and must not
            // start with S:, since {S:…} spans are read whole.
            if (matched.Close(open) is { } close && text.IndexOf('{', open + 1, close - open - 1) >= 0
                                                 && !Named(text, open))
            {
                groups.Add((open, close));
            }

            // Reading skips past a group's close, so a brace nested inside it never starts a
            // second group; a brace without a close only moves reading on by one.
            open = text.IndexOf('{', (matched.Close(open) ?? open) + 1);
        }

        return groups;
    }

    /// <summary>The whole text being one brace string.</summary>
    private static bool Escaped(string text) =>
        text.StartsWith(_escapeOpen, StringComparison.Ordinal) && text.EndsWith(_escapeClose, StringComparison.Ordinal);

    /// <summary>
    /// Where a brace that holds nothing but keepass's escape syntax, <c>{\{…\}}</c>, closes.
    /// </summary>
    private static int? EscapeInside(string text, int open, MatchedBraces matched)
    {
        // For {\{x\}} the outer brace closes at the last character, and the text between is itself
        // one escape.
        if (text.AsSpan(open + 1).StartsWith(_escapeOpen, StringComparison.Ordinal)
            && matched.Close(open) is { } close
            && Escaped(text[(open + 1)..close]))
        {
            return close;
        }

        return null;
    }

    private static bool Named(string text, int open) =>
        text.AsSpan(open + 1).StartsWith(_named, StringComparison.Ordinal);

    private static Placeholder? Classify(string inner)
    {
        // Known keywords are checked first, so none of them can be read as a date-time or prefix
        // form.
        foreach (var (keyword, field) in _fills)
        {
            if (string.Equals(keyword, inner, StringComparison.OrdinalIgnoreCase))
                return new Placeholder($"{{{keyword}}}", field);
        }

        // The list's spelling is shown, so {uuid} is shown as {UUID}.
        if (_unfilled.FirstOrDefault(keyword => string.Equals(keyword, inner, StringComparison.OrdinalIgnoreCase))
            is { } bare)
        {
            return new Placeholder($"{{{bare}}}", null);
        }

        // Any other date-time spelling, letters and underscores only, is shown under one name.
        if (inner.StartsWith(_dateTime, StringComparison.OrdinalIgnoreCase)
            && inner.Length > _dateTime.Length
            && inner.All(c => char.IsAsciiLetter(c) || c == '_'))
        {
            // {dt_foo} is shown as {DT_…}; a digit or any other character leaves the text unknown,
            // so it stays in the text as written.
            return new Placeholder(_dateTimeShown, null);
        }

        // Only a lower-case s: reaches here, since Tokens takes S: first; the rest of the text is
        // the field name.
        if (inner.StartsWith(_named, StringComparison.OrdinalIgnoreCase))
            return new Placeholder(null, inner[_named.Length..]);

        return Prefixed(inner);
    }

    private static Placeholder? Prefixed(string inner)
    {
        // The first matching prefix in list order wins, and its listed spelling is shown, so
        // {url:x} becomes {URL:…}.
        return _unfilledPrefixes.FirstOrDefault(prefix => inner.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                   is { } named
            ? new Placeholder($"{{{named}…}}", null)
            : null;
    }

    private static string Unreadable(string field, PlaceholderFields fields)
    {
        // A field the given set lacks is reported as missing; one the set has but gives no value
        // for is reported as never released.
        return !fields.Has(field)
            ? _noField
            : _neverReleased;
    }

    /// <summary>The brace each open brace is closed by, none where an empty pair lies in between.</summary>
    private sealed class MatchedBraces
    {
        /// <summary>
        /// Entry i counts the empty {} pairs whose close brace lies before position i.
        /// </summary>
        private readonly int[] _empties;
        private readonly Dictionary<int, int> _partners = [];

        internal MatchedBraces(string text)
        {
            var stack = new Stack<int>();
            _empties = new int[text.Length + 1];
            for (var index = 0; index < text.Length; index++)
            {
                // An empty pair ends at a close brace right after an open one, so position 0 can
                // never end one.
                _empties[index + 1] = _empties[index] + (text[index] is '}' && index > 0 && text[index - 1] is '{' ? 1 : 0);
                switch (text[index])
                {
                    case '{':
                        stack.Push(index);
                        break;
                    // A close brace with nothing open is ignored, and an open brace that is never
                    // closed gets no partner.
                    case '}' when stack.Count > 0:
                        _partners[stack.Pop()] = index;
                        break;
                }
            }
        }

        internal int? Close(int open)
        {
            // Gives a close only if no empty pair ends after the open brace, up to and including
            // the close; in {a{}b} the outer brace gets none, and in {} the brace gets none
            // because its own close ends an empty pair.
            return _partners.TryGetValue(open, out var close) && _empties[close + 1] == _empties[open + 1]
                ? close
                : null;
        }
    }

    /// <summary>
    /// Open and Close are the inclusive bounds of the span that the token replaces.
    /// </summary>
    private readonly record struct Token(int Open, int Close, Placeholder? Placeholder);

    /// <summary>One reference and what keepass's fill-in names of it.</summary>
    /// <param name="Keyword">The spelling shown for it, none for a field named through <c>{S:…}</c>.</param>
    /// <param name="Field">Which entry field it is filled in from, none where qualelia does not fill it in.</param>
    /// <param name="Refused">Why it is not filled in, where it is refused whatever it names.</param>
    private sealed record Placeholder(string? Keyword, string? Field, string? Refused = null)
    {
        internal string Shown(PlaceholderFields? fields)
        {
            if (Keyword is { } shown)
                return shown;
            // With no fields, as when a refusal comes before any were read, every {S:…} is shown
            // generically; a known name is sanitized before it is shown.
            if (Field is not { } field || fields?.Has(field) != true)
                return _namedShown;

            return $"{{S:{EntryNameSanitizer.Sanitize(field, EntryNameSanitizer.MaximumLength).Text}}}";
        }
    }

    /// <summary>One value once it has been filled in, and how deep its placeholders nest.</summary>
    private sealed record FilledText(string Text, int Height)
    {
        /// <summary>
        /// Only the type name is printed, so formatting a FilledText never shows the filled text.
        /// </summary>
        public override string ToString() => nameof(FilledText);
    }

    /// <summary>One filling in, shared from the entry the value is planted under down along its placeholders.</summary>
    private sealed class Filling(Func<PlaceholderFields> read)
    {
        private readonly Func<PlaceholderFields> _read = read;
        /// <summary>
        /// Finished fields by name, reused when a later placeholder names them again.
        /// </summary>
        private readonly Dictionary<string, FilledText> _filled = new(StringComparer.Ordinal);
        /// <summary>
        /// Fields being filled right now; meeting one of them again is a loop.
        /// </summary>
        private readonly HashSet<string> _open = new(StringComparer.Ordinal);
        private readonly List<string> _parts = [];
        /// <summary>
        /// Read on first use through Fields; Refuse uses it as it stands and never reads it.
        /// </summary>
        private PlaceholderFields? _fields;

        internal PlaceholderRefusal? Refusal { get; private set; }

        internal IReadOnlyList<string> Parts => _parts;

        private PlaceholderFields Fields => _fields ??= _read();

        internal FilledText? Text(string text, int level)
        {
            var filled = new StringBuilder();
            // One more than the tallest placeholder filled in, and 0 where there is none.
            var depth = 0;
            // Start of the text not yet copied.
            var edge = 0;
            var any = false;
            Placeholder? last = null;
            foreach (var token in Scan(text))
            {
                filled.Append(text, edge, token.Open - edge);
                edge = token.Close + 1;
                any = true;
                // Its Open is the backslash and its Close the final brace, so copying from Open+2
                // for Close−Open−3 characters keeps what lies between the escapes: \{x\} becomes
                // {x}.
                if (token.Placeholder is not { } placeholder)
                {
                    // An escaped brace is filled in as the brace it spells, without its backslashes.
                    filled.Append('{').Append(text, token.Open + 2, token.Close - token.Open - 3).Append('}');
                    continue;
                }

                last = placeholder;
                // Resolve has already set Refusal, so the fill stops here.
                if (Resolve(placeholder, level) is not { } given)
                    return null;
                // Checked before appending, so a field's text is never appended past the limit.
                if (filled.Length + given.Text.Length > MaximumLength)
                    return Refuse(placeholder, _long);

                filled.Append(given.Text);
                // If {USERNAME} holds plain abc, its Height is 0, so this text's height is 1.
                depth = Math.Max(depth, given.Height + 1);
            }

            // Without tokens, the text is returned uncopied.
            if (!any)
                return new FilledText(text, 0);

            filled.Append(text, edge, text.Length - edge);
            // Only a text that met a placeholder is refused for its length, and the refusal names
            // the last placeholder met.
            return last is not null && filled.Length > MaximumLength
                ? Refuse(last, _long)
                : new FilledText(filled.ToString(), depth);
        }

        private FilledText? Resolve(Placeholder placeholder, int level)
        {
            // A refusal from scanning wins even where the field could be read.
            if (placeholder.Refused is { } kept)
                return Refuse(placeholder, kept);
            if (placeholder.Field is not { } field)
                return Refuse(placeholder, _notFilled);
            if (Fields.Value(field) is not { } held)
                return Refuse(placeholder, Unreadable(field, Fields));
            if (_filled.TryGetValue(field, out var shared))
            {
                // A field filled in before is reused where its nesting still fits at this level.
                return level + shared.Height <= KeePassPlaceholders.MaximumDepth
                    ? shared
                    : Refuse(placeholder, _deep);
            }

            // Placeholders in text at level 11 are refused, so a value may chain through ten
            // fields, the last of which must be plain.
            if (level > MaximumDepth)
                return Refuse(placeholder, _deep);

            // A field reached again while it is still being filled in leads back to itself.
            if (!_open.Add(field))
                return Refuse(placeholder, _loops);

            var result = Text(held, level + 1);
            // Removed once done, so a field reached along two separate paths is not taken for a
            // loop; the cache serves it the second time.
            _open.Remove(field);
            if (result is not null)
            {
                // Only successes are cached; a refusal ends the fill anyway.
                _filled[field] = result;
                if (result.Text.Length > 0 && !_parts.Contains(result.Text))
                    _parts.Add(result.Text);
            }

            return result;
        }

        private FilledText? Refuse(Placeholder placeholder, string ending)
        {
            // Null returns straight up through Text and Resolve, so only one refusal is ever made
            // per fill, and Fill reports it.
            Refusal = new PlaceholderRefusal(placeholder.Shown(_fields), ending);
            return null;
        }
    }
}
