/*
 * Reads and writes .env text. A line is "KEY=value", optionally after "export "; blank lines and
 * lines starting with '#' are skipped. A double-quoted value takes \n, \" and \\ escapes, a single-
 * quoted one is literal, an unquoted one ends before " #". '$' is never expanded: a value holding
 * one is taken as written, and noted. The writer quotes what needs quoting, and notes the values
 * whose escapes other readers may take differently.
 */
using System.Text;

namespace Qualelia.Core;

/// <summary>Something worth noting about one value read.</summary>
public sealed record DotEnvNote(string Key, DotEnvNoteKind Kind);

/// <summary>Something worth noting about one value written.</summary>
public sealed record DotEnvWriteNote(string Key, DotEnvWriteNoteKind Kind);

/// <summary>A line of a .env text that does not read.</summary>
public sealed record DotEnvProblem(int Line, string Message);

/// <summary>One "KEY=value" line as read, or the line's problem.</summary>
public sealed record DotEnvLine(int Line, string Key, string Value, string? Problem);

/// <summary>A .env text as read: its variables in file order, its notes and its problems.</summary>
public sealed record DotEnvDocument(IReadOnlyList<EnvVariable> Variables, IReadOnlyList<DotEnvNote> Notes, IReadOnlyList<DotEnvProblem> Problems)
{
    /// <summary>Every assignment line, including those with a problem, with its line number.</summary>
    public IReadOnlyList<DotEnvLine> Lines { get; init; } = [];
}

/// <summary>The .env text of a set of variables, and what is worth noting about it.</summary>
public sealed record DotEnvText(string Text, IReadOnlyList<DotEnvWriteNote> Notes);

/// <summary>The .env reader.</summary>
public static class DotEnv
{
    /// <summary>Decodes a file's bytes as UTF-8 text (a byte-order mark is dropped).</summary>
    public static bool TryDecode(byte[] bytes, out string text, out string? problem)
    {
        try
        {
            text = new UTF8Encoding(false, true).GetString(bytes);
        }
        catch (DecoderFallbackException)
        {
            text = string.Empty;
            problem = "the file is not UTF-8 text";
            return false;
        }

        if (text.StartsWith('\uFEFF')) text = text[1..];
        problem = text.Contains('\0') ? "the file holds binary data, not text" : null;
        if (problem is not null) text = string.Empty;
        return problem is null;
    }

    /// <summary>Reads <paramref name="text"/>; false when any line has a problem (the document still lists them all).</summary>
    public static bool TryParse(string text, out DotEnvDocument document)
    {
        var lines = new List<DotEnvLine>();
        var notes = new List<DotEnvNote>();
        var raw = text.Replace("\r\n", "\n").Split('\n');
        for (var i = 0; i < raw.Length; i++)
        {
            var number = i + 1;
            var line = raw[i].Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            if (line.StartsWith("export ", StringComparison.Ordinal)) line = line[7..].TrimStart();
            var equals = line.IndexOf('=');
            if (equals < 0)
            {
                lines.Add(new DotEnvLine(number, line, string.Empty, "has no '='"));
                continue;
            }

            var key = line[..equals].Trim();
            var rest = line[(equals + 1)..].TrimStart();
            string value;
            string? problem = key.Length == 0 ? "has no name before '='" : null;
            if (rest.StartsWith('"'))
            {
                var built = new StringBuilder();
                var closed = false;
                var j = 1;
                // A quoted value may run over several lines until its closing quote.
                while (true)
                {
                    for (; j < rest.Length; j++)
                    {
                        var c = rest[j];
                        if (c == '\\' && j + 1 < rest.Length)
                        {
                            var next = rest[++j];
                            built.Append(next switch { 'n' => '\n', 'r' => '\r', 't' => '\t', _ => next });
                        }
                        else if (c == '"')
                        {
                            closed = true;
                            break;
                        }
                        else built.Append(c);
                    }

                    if (closed || i + 1 >= raw.Length) break;
                    built.Append('\n');
                    rest = raw[++i];
                    j = 0;
                }

                value = built.ToString();
                if (!closed) problem ??= "has a '\"' that is never closed";
                else if (rest[(j + 1)..].Trim() is { Length: > 0 } after && !after.StartsWith('#')) problem ??= "has text after its closing quote";
                if (value.Contains('$')) notes.Add(new DotEnvNote(key, DotEnvNoteKind.LiteralInterpolation));
            }
            else if (rest.StartsWith('\''))
            {
                var close = rest.IndexOf('\'', 1);
                value = close < 0 ? rest[1..] : rest[1..close];
                if (close < 0) problem ??= "has a \"'\" that is never closed";
            }
            else
            {
                var comment = rest.IndexOf(" #", StringComparison.Ordinal);
                if (comment >= 0)
                {
                    rest = rest[..comment];
                    notes.Add(new DotEnvNote(key, DotEnvNoteKind.InlineCommentRemoved));
                }

                value = rest.TrimEnd();
                if (value.Contains('$')) notes.Add(new DotEnvNote(key, DotEnvNoteKind.LiteralInterpolation));
            }

            lines.Add(new DotEnvLine(number, key, value, problem));
        }

        document = new DotEnvDocument(
            [.. lines.Where(line => line.Problem is null).Select(line => new EnvVariable(line.Key, line.Value))],
            notes,
            [.. lines.Where(line => line.Problem is not null).Select(line => new DotEnvProblem(line.Line, $"line {line.Line} {line.Problem}"))])
        { Lines = lines };
        return document.Problems.Count == 0;
    }
}

/// <summary>The .env writer.</summary>
public static class DotEnvWriter
{
    /// <summary>The variables as .env text, one line each; false, with why, when a name can't be written.</summary>
    public static bool TryFormat(IReadOnlyList<EnvVariable> variables, out DotEnvText text, out string reason)
    {
        var built = new StringBuilder();
        var notes = new List<DotEnvWriteNote>();
        foreach (var variable in variables)
        {
            if (!EnvConvention.IsEnvNamedField(variable.Key))
            {
                text = new DotEnvText(string.Empty, []);
                reason = $"has a name no .env file takes: {EntryNameSanitizer.Sanitize(variable.Key).Text}";
                return false;
            }

            var value = variable.Value;
            if (value.Length > 0 && value.All(static c => char.IsAsciiLetterOrDigit(c) || "_-./:@+,=%".Contains(c)))
            {
                built.Append(variable.Key).Append('=').Append(value).Append('\n');
                continue;
            }

            var escaped = value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("$", "\\$");
            if (escaped.Length != value.Length) notes.Add(new DotEnvWriteNote(variable.Key, DotEnvWriteNoteKind.EscapeDialect));
            built.Append(variable.Key).Append("=\"").Append(escaped).Append("\"\n");
        }

        text = new DotEnvText(built.ToString(), notes);
        reason = string.Empty;
        return true;
    }
}
