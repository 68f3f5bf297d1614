/*
 * Reads comma-separated files the way RFC 4180 writes them: fields split by commas, records by
 * CRLF or LF, a quoted field holding commas, line breaks and doubled quotes. The bytes must be
 * UTF-8 (a byte order mark is dropped). TryRead reads every record, skipping blank lines;
 * FirstRecord reads only the header from the first bytes of a file, to recognise its format.
 */
using System.Text;

namespace Qualelia.Infrastructure;

public static class Csv
{
    /// <summary>Every record of <paramref name="file"/>, or why it is not CSV.</summary>
    public static bool TryRead(ReadOnlySpan<byte> file, out IReadOnlyList<CsvRecord> records, out string? malformed)
    {
        records = [];
        string text;
        try
        {
            text = new UTF8Encoding(false, true).GetString(file).TrimStart('\uFEFF');
        }
        catch (DecoderFallbackException)
        {
            malformed = "it is not UTF-8 text";
            return false;
        }
        var read = new List<CsvRecord>();
        int position = 0, line = 1;
        while (position < text.Length)
        {
            int start = line;
            if (!TryRecord(text, ref position, ref line, out var fields))
            {
                malformed = $"a quoted field opened on line {start} is never closed";
                return false;
            }
            if (fields is not [""])
                read.Add(new CsvRecord(start, fields));
        }
        records = read;
        malformed = null;
        return true;
    }

    /// <summary>The first record's fields, or <c>null</c> when the bytes hold no whole first record.</summary>
    public static IReadOnlyList<string>? FirstRecord(ReadOnlySpan<byte> start)
    {
        string text = Encoding.UTF8.GetString(start).TrimStart('\uFEFF');
        int position = 0, line = 1;
        return text.Length > 0 && TryRecord(text, ref position, ref line, out var fields) && fields is not [""] ? fields : null;
    }

    /// <summary>Reads one record from <paramref name="position"/> up to and past its line break.</summary>
    private static bool TryRecord(string text, ref int position, ref int line, out List<string> fields)
    {
        fields = [];
        var field = new StringBuilder();
        bool quoted = false;
        while (position < text.Length)
        {
            char c = text[position++];
            if (quoted)
            {
                if (c == '"' && position < text.Length && text[position] == '"') { field.Append('"'); position++; }
                else if (c == '"') quoted = false;
                else
                {
                    if (c == '\n') line++;
                    field.Append(c);
                }
                continue;
            }
            switch (c)
            {
                case '"' when field.Length == 0:
                    quoted = true;
                    break;
                case ',':
                    fields.Add(field.ToString());
                    field.Clear();
                    break;
                case '\r' when position < text.Length && text[position] == '\n':
                    break;
                case '\n':
                    line++;
                    fields.Add(field.ToString());
                    return true;
                default:
                    field.Append(c);
                    break;
            }
        }
        fields.Add(field.ToString());
        return !quoted;
    }
}
