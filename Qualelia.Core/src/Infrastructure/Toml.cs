/*
 * The small part of TOML the program's own files use: comments, [[table]] (or [table]) headers,
 * and key = value pairs whose value is a basic "string", an integer, or true/false. Pairs before
 * the first header form a table named "". Reading is bounded by TomlLimits (bytes, lines, line
 * length, string length, tables, pairs per table), and every problem names its line. TomlWriter
 * writes the same subset back, quoting strings so that reading them gives the same text.
 */
using System.Globalization;
using System.Text;

namespace Qualelia.Infrastructure;

public enum TomlValueKind { Text, Number, Boolean }

/// <summary>One value: <see cref="Text"/> for a string, <see cref="Number"/> for an integer or a boolean (1 or 0).</summary>
public sealed record TomlValue(TomlValueKind Kind, string Text, long Number);

public sealed record TomlPair(string Key, TomlValue Value, int Line);

/// <summary>The bounds a file must keep to before it is read.</summary>
public sealed record TomlLimits
{
    /// <summary>The limits of a settings or policy file.</summary>
    public static TomlLimits Policy { get; } = new();

    /// <summary>
    /// TryDecode enforces Bytes; TryParse enforces Lines, LineLength, Tables and Pairs; TryValue
    /// and TomlWriter.CanWrite enforce StringLength. Policy keeps these defaults unchanged.
    /// </summary>
    public int Bytes { get; init; } = 65536;
    public int Lines { get; init; } = 1024;
    public int LineLength { get; init; } = 1024;
    public int StringLength { get; init; } = 1024;
    public int Tables { get; init; } = 64;
    public int Pairs { get; init; } = 64;
}

public sealed class TomlTable(string name, int line)
{
    public string Name { get; } = name;

    /// <summary>The line of the header, or 1 for the pairs before any header.</summary>
    public int Line { get; } = line;

    public List<TomlPair> Pairs { get; } = [];

    /// <summary>
    /// Keys match ordinally, and pair is left null when none matches; TryParse refuses a repeated
    /// key within a table, so at most one pair can match in a parsed table.
    /// </summary>
    public bool TryGet(string key, out TomlPair pair)
    {
        pair = Pairs.FirstOrDefault(p => p.Key == key)!;
        return pair is not null;
    }
}

public sealed class TomlDocument
{
    /// <summary>
    /// Tables keep file order, and because [x] and [[x]] both just open a new table, the same name
    /// can appear more than once.
    /// </summary>
    public List<TomlTable> Tables { get; } = [];
}

public static class Toml
{
    /// <summary>Reads and parses a TOML file; a missing file is no problem and gives no document.</summary>
    public static bool TryReadFile(string path, TomlLimits limits, out TomlDocument? document, out string problem)
    {
        document = null;
        byte[] bytes;
        // A missing file or directory returns true with a null document and an empty problem.
        // Other I/O and access errors return false with the exception's message, and any other
        // exception propagates.
        try
        {
            bytes = File.ReadAllBytes(path);
        }
        catch (Exception caught) when (caught is FileNotFoundException or DirectoryNotFoundException)
        {
            problem = string.Empty;
            return true;
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
        {
            problem = caught.Message;
            return false;
        }
        if (!TryDecode(bytes, limits, out var text, out problem) || !TryParse(text, limits, out var parsed, ref problem))
            return false;
        document = parsed;
        return true;
    }

    /// <summary>Decodes strict UTF-8 within the byte limit, dropping a byte order mark.</summary>
    public static bool TryDecode(byte[] bytes, TomlLimits limits, out string text, out string problem)
    {
        text = string.Empty;
        // The size is checked before decoding, so an oversize file is never decoded.
        if (bytes.Length > limits.Bytes)
        {
            problem = $"larger than {limits.Bytes} bytes";
            return false;
        }
        try
        {
            // The throwing decoder raises DecoderFallbackException on invalid bytes instead of
            // putting in replacement characters; TrimStart drops any leading U+FEFF characters.
            text = new UTF8Encoding(false, true).GetString(bytes).TrimStart('\uFEFF');
        }
        catch (DecoderFallbackException)
        {
            problem = "not UTF-8 text";
            return false;
        }
        problem = string.Empty;
        return true;
    }

    public static bool TryParse(string text, TomlLimits limits, out TomlDocument document, ref string problem)
    {
        document = new TomlDocument();
        // Lines are split at LF and a trailing CR is trimmed from each, so CRLF and LF files read
        // alike.
        string[] lines = text.Split('\n');
        if (lines.Length > limits.Lines)
            return Fail($"more than {limits.Lines} lines", ref problem);
        TomlTable table = new(string.Empty, 1);
        for (int i = 0; i < lines.Length; i++)
        {
            int number = i + 1;
            string line = lines[i].TrimEnd('\r');
            if (line.Length > limits.LineLength)
                return Fail($"line {number}: longer than {limits.LineLength} characters", ref problem);
            string s = line.Trim(' ', '\t');
            if (s.Length == 0 || s[0] == '#')
                continue;
            if (s[0] == '[')
            {
                // Both header forms need a bare name and nothing but a comment after the brackets.
                // So [a.b] and "[x] y" fail, and [[a] fails because it has no closing ]].
                bool array = s.StartsWith("[[", StringComparison.Ordinal);
                int close = s.IndexOf(array ? "]]" : "]", StringComparison.Ordinal);
                string name = close < 0 ? string.Empty : s[(array ? 2 : 1)..close].Trim();
                if (close < 0 || !IsBareKey(name) || !IsEnd(s[(close + (array ? 2 : 1))..]))
                    return Fail($"line {number}: a table header is malformed", ref problem);
                // A finished table is kept when it has a name or at least one pair, so an empty
                // leading unnamed table is dropped while an empty named one is kept. Checking the
                // count after adding allows at most limits.Tables tables in all.
                if (table.Pairs.Count > 0 || table.Name.Length > 0)
                    document.Tables.Add(table);
                if (document.Tables.Count >= limits.Tables)
                    return Fail($"line {number}: more than {limits.Tables} tables", ref problem);
                table = new TomlTable(name, number);
                continue;
            }
            // The key is everything before the first '=' and must be bare, so quoted or dotted
            // keys fail; the same key may recur in different tables.
            int equals = s.IndexOf('=');
            string key = equals < 0 ? string.Empty : s[..equals].Trim(' ', '\t');
            if (!IsBareKey(key))
                return Fail($"line {number}: expected key = value", ref problem);
            if (table.TryGet(key, out _))
                return Fail($"line {number}: {key} is given twice", ref problem);
            // The count is checked before adding, so a table holds at most limits.Pairs pairs.
            if (table.Pairs.Count >= limits.Pairs)
                return Fail($"line {number}: more than {limits.Pairs} keys in one table", ref problem);
            if (!TryValue(s[(equals + 1)..].Trim(' ', '\t'), limits, out var value, out string why))
                return Fail($"line {number}: {why}", ref problem);
            table.Pairs.Add(new TomlPair(key, value, number));
        }
        if (table.Pairs.Count > 0 || table.Name.Length > 0)
            document.Tables.Add(table);
        return true;
    }

    private static bool TryValue(string s, TomlLimits limits, out TomlValue value, out string why)
    {
        value = null!;
        why = string.Empty;
        if (s.StartsWith('"'))
        {
            var text = new StringBuilder();
            int i = 1;
            for (; i < s.Length && s[i] != '"'; i++)
            {
                char c = s[i];
                // Raw control characters other than tab are refused; they have to be written as
                // escapes, as Quote does.
                if (char.IsControl(c) && c != '\t') { why = "a string holds a control character"; return false; }
                if (c != '\\') { text.Append(c); continue; }
                if (++i >= s.Length) break;
                switch (s[i])
                {
                    case '"': text.Append('"'); break;
                    case '\\': text.Append('\\'); break;
                    case 'n': text.Append('\n'); break;
                    case 't': text.Append('\t'); break;
                    case 'r': text.Append('\r'); break;
                    case 'b': text.Append('\b'); break;
                    case 'f': text.Append('\f'); break;
                    case 'u' when i + 4 < s.Length && int.TryParse(s.AsSpan(i + 1, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int u):
                        text.Append((char)u); i += 4; break;
                    default: why = "a string holds an unknown escape"; return false;
                }
            }
            // Only spaces and a comment may follow the closing quote, so "a" "b" fails.
            if (i >= s.Length || !IsEnd(s[(i + 1)..])) { why = "a string is not closed"; return false; }
            if (text.Length > limits.StringLength) { why = $"a string is longer than {limits.StringLength} characters"; return false; }
            value = new TomlValue(TomlValueKind.Text, text.ToString(), 0);
            return true;
        }
        int hash = s.IndexOf('#');
        // A bare value ends at the first '#'. For booleans, Text keeps the word itself.
        string bare = (hash < 0 ? s : s[..hash]).Trim(' ', '\t');
        if (bare is "true" or "false")
        {
            value = new TomlValue(TomlValueKind.Boolean, bare, bare == "true" ? 1 : 0);
            return true;
        }
        // Underscores are dropped before parsing, and a trailing one is refused. So 1_000 gives
        // 1000 with Text "1_000" and +5 gives 5, but 1_ and 0x10 fail.
        if (long.TryParse(bare.Replace("_", ""), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long number) && bare.Length > 0 && bare[^1] != '_')
        {
            value = new TomlValue(TomlValueKind.Number, bare, number);
            return true;
        }
        why = "a value is neither a quoted string, a whole number nor true or false";
        return false;
    }

    /// <summary>Nothing but spaces and an optional comment.</summary>
    private static bool IsEnd(string rest)
    {
        string r = rest.Trim(' ', '\t');
        return r.Length == 0 || r[0] == '#';
    }

    /// <summary>
    /// A bare key is non-empty and holds only ASCII letters, digits, underscores and hyphens; table
    /// names, keys and TomlWriter.CanWrite all use this test.
    /// </summary>
    internal static bool IsBareKey(string key) =>
        key.Length > 0 && key.All(c => char.IsAsciiLetterOrDigit(c) || c is '_' or '-');

    private static bool Fail(string message, ref string problem)
    {
        problem = message;
        return false;
    }
}

/// <summary>Builds a file of the subset <see cref="Toml"/> reads, one call per line.</summary>
public sealed class TomlWriter(TomlLimits limits)
{
    /// <summary>
    /// Each call appends one line ending in LF, which TryParse reads back as one line.
    /// </summary>
    private readonly StringBuilder _text = new();

    /// <summary>Whether <paramref name="value"/> can be written under <paramref name="key"/> and read back the same.</summary>
    public bool CanWrite(string key, string value) =>
        Toml.IsBareKey(key) && value.Length <= limits.StringLength && !value.Any(char.IsSurrogate)
        && key.Length + Quote(value).Length + 3 <= limits.LineLength;

    /// <summary>
    /// Line breaks become spaces, so a comment stays on one line and cannot start a pair or a
    /// header.
    /// </summary>
    public TomlWriter Comment(string text) => Line("#" + text.ReplaceLineEndings(" "));

    public TomlWriter BlankLine() => Line(string.Empty);

    /// <summary>Opens a <c>[[name]]</c> table.</summary>
    public TomlWriter Table(string name) => Line($"[[{name}]]");

    /// <summary>
    /// Text quotes whatever it is given; CanWrite is the test of whether reading gives the same
    /// value back.
    /// </summary>
    public TomlWriter Text(string key, string value) => Line($"{key} = {Quote(value)}");

    /// <summary>
    /// Invariant culture keeps the number to a plain sign and digits. A comment goes after " # ",
    /// and TryValue drops it at the '#'.
    /// </summary>
    public TomlWriter Number(string key, long value, string? comment = null) =>
        Line(string.Create(CultureInfo.InvariantCulture, $"{key} = {value}") + (comment is null ? string.Empty : " # " + comment));

    public TomlWriter Boolean(string key, bool value) => Line($"{key} = {(value ? "true" : "false")}");

    public override string ToString() => _text.ToString();

    private TomlWriter Line(string line)
    {
        _text.Append(line).Append('\n');
        return this;
    }

    private static string Quote(string value)
    {
        var quoted = new StringBuilder("\"");
        foreach (char c in value)
        {
            quoted.Append(c switch
            {
                '"' => "\\\"",
                '\\' => "\\\\",
                '\n' => "\\n",
                '\t' => "\\t",
                '\r' => "\\r",
                _ when char.IsControl(c) => $"\\u{(int)c:X4}",
                _ => c.ToString(),
            });
        }
        return quoted.Append('"').ToString();
    }
}
