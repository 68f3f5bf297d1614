/*
 * Shared by the CSV readers: Records turns the file's bytes into records, Columns maps the
 * header's names to their indexes, and Empty and UnreadColumns describe, as ExportOmission values,
 * what a record holds that will not be read. Totp brings a secret into one URI form, and Named
 * words the part an omission names. Every refusal here is an ExportFormatException, whose message
 * Read in ExportImport puts after the file's name.
 */
using System.Linq;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Import;

/// <summary>
/// The machinery a CSV export is read by: its records, its header's columns by name, and what of a
/// record was not read.
/// </summary>
internal static class CsvExport
{
    /// <summary>
    /// All of the <paramref name="file"/>'s records, the first of them its header, a refusal if the
    /// text does not parse or holds no record.
    /// </summary>
    internal static IReadOnlyList<CsvRecord> Records(ReadOnlySpan<byte> file)
    {
        // A parse failure gives its reason in malformed, which becomes the refusal's message.
        if (!Qualelia.Infrastructure.Csv.TryRead(file, out IReadOnlyList<CsvRecord> records, out string? malformed))
        {
            throw new ExportFormatException(malformed);
        }
        // A header alone passes; only a file with no record at all is refused, so callers can take
        // the first record as the header.
        if (records.Count == 0)
        {
            throw new ExportFormatException("it is empty");
        }
        return records;
    }

    /// <summary>
    /// The columns of a header row, by name, a refusal if one is named twice or one the format needs
    /// is not there.
    /// </summary>
    internal static Dictionary<string, int> Columns(IReadOnlyList<string> header, IEnumerable<string> required, StringComparer comparer)
    {
        Dictionary<string, int> columns = new(comparer);
        for (int column = 0; column < header.Count; column++)
        {
            // Names clash under the caller's comparer, so with a case-insensitive one, URL and url
            // count as the same column named twice.
            if (!columns.TryAdd(header[column], column))
            {
                throw new ExportFormatException("its header names the " + header[column] + " column twice");
            }
        }
        // Only the first absent name, in the order required gives them, is reported, even when
        // several are missing.
        string? missing = required.FirstOrDefault(name => !columns.ContainsKey(name));
        if (missing is not null)
        {
            throw new ExportFormatException("its header has no " + missing + " column");
        }
        return columns;
    }

    /// <summary>
    /// An omission for a record whose fields are all empty, or <c>null</c> when it holds anything.
    /// </summary>
    internal static ExportOmission? Empty(CsvRecord record)
        => record.Fields.All(field => field.Length == 0)
            ? new ExportOmission(record.ToString(), "it holds nothing")
            : null;

    /// <summary>
    /// The named columns a record has anything in that were not read.
    /// </summary>
    internal static List<ExportOmission> UnreadColumns(
        Dictionary<string, int> columns, CsvRecord record, IReadOnlySet<string> read, string source)
        => columns.Where(column => !read.Contains(column.Key) && record.Fields[column.Value].Length > 0)
            .OrderBy(column => column.Value)
            .Select(column => new ExportOmission(Named("column", column.Key), "qualelia does not read this column of a " + source + " export"))
            .ToList();

    /// <summary>
    /// The TOTP secret as an <c>otpauth://</c> URI, a bare secret wrapped in one, empty where there is none.
    /// </summary>
    internal static string Totp(string totp, string title, string username)
    {
        // Whitespace counts as no secret, so a field of spaces yields no URI.
        if (string.IsNullOrWhiteSpace(totp))
        {
            return string.Empty;
        }
        return totp.StartsWith("otpauth://", StringComparison.Ordinal)
            ? totp
            : "otpauth://totp/" + Uri.EscapeDataString(title) + ":" + Uri.EscapeDataString(username)
                + "?secret=" + Uri.EscapeDataString(totp);
    }

    /// <summary>
    /// Named("column", "") gives "a column with no name", and Named("column", "Email") gives
    /// "column Email".
    /// </summary>
    internal static string Named(string kind, string name) => name.Length == 0 ? "a " + kind + " with no name" : kind + " " + name;
}
