/*
 * Turns a CSV export into vault items. Recognizes accepts a header only when every non-empty
 * column is one this reads and all required columns appear. Read takes the column positions from
 * the first record once and maps each later record through a lookup into Item. Rows that
 * CsvExport.Empty reports are kept as omissions instead of items, and each item records its own
 * unread columns. The favourite and archived flags and the item type all travel as tags, and an
 * unexpected flag value is noted as an omission rather than guessed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Import;

/// <summary>
/// Reads a 1Password CSV export.
/// </summary>
internal sealed class OnePasswordCsvReader : IExportReader {
    /// <summary>
    /// Recognizes demands every one of these in the header, and Read hands them to
    /// CsvExport.Columns. The other columns in _read may be absent, and their cells then read as
    /// empty.
    /// </summary>
    static readonly string[] _required = ["title", "url", "username", "password", "notes"];

    /// <summary>
    /// What this reads. Any other column is named as an omission rather than
    /// dropped without a word.
    /// </summary>
    static readonly HashSet<string> _read = new(StringComparer.OrdinalIgnoreCase) {
        "title", "url", "username", "password", "notes", "otpauth", "favorite", "archived", "tags", "type"
    };

    /// <summary>
    /// The tags that carry the favourite and archived marks into the item.
    /// </summary>
    private const string _favoriteTag = "Favorite";
    private const string _archivedTag = "Archived";

    /// <summary>
    /// Tags may be split by commas or semicolons: "a; b,,c" yields a, b and c, because empty pieces
    /// are dropped and the rest are trimmed.
    /// </summary>
    static readonly char[] _tagSeparators = [',', ';'];

    public string Format => "1Password CSV";

    public int MaximumBytes => 32 * 1024 * 1024;

    public bool Recognizes(string fileName, ReadOnlySpan<byte> start) {
        var header = Csv.FirstRecord(start);
        // An empty header column is tolerated, so a trailing comma does not stop recognition, and
        // both checks ignore case.
        return header is not null
            && header.All(column => column.Length is 0 || _read.Contains(column))
            && _required.All(column => header.Contains(column, StringComparer.OrdinalIgnoreCase));
    }

    public ExportContents Read(ReadOnlySpan<byte> file) {
        var records = CsvExport.Records(file);
        // The first record is taken as the header, so records must hold at least one.
        var columns = CsvExport.Columns(records[0].Fields, _required, StringComparer.OrdinalIgnoreCase);

        var entries = new List<ExportItem>();
        var skipped = new List<ExportOmission>();

        foreach (var record in records.Skip(1)) {
            var empty = CsvExport.Empty(record);
            if (empty is not null) {
                skipped.Add(empty);
                continue;
            }

            // The lookup gives an empty string for a column the header lacks, so a missing
            // optional column reads as empty.
            entries.Add(Item(
                column => columns.TryGetValue(column, out var at) ? record.Fields[at] : string.Empty,
                CsvExport.UnreadColumns(columns, record, _read, "1Password")));
        }

        return new(entries, skipped);
    }

    private static ExportItem Item(Func<string, string> cell, List<ExportOmission> omitted) {
        var title = cell("title");
        var username = cell("username");
        var url = cell("url");

        var tags = cell("tags")
            .Split(_tagSeparators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToList();
        // The type, when present, becomes one more tag after the listed ones.
        if (cell("type") is { Length: > 0 } type) {
            tags.Add(type);
        }
        // Each mark is checked separately, so both bad values are noted. For example, favorite
        // "true" adds the Favorite tag.
        if (Marked(cell("favorite"), "favorite mark", omitted)) {
            tags.Add(_favoriteTag);
        }
        if (Marked(cell("archived"), "archived mark", omitted)) {
            tags.Add(_archivedTag);
        }

        // An empty url gives an empty Urls list rather than one blank entry, and Totp is given the
        // title and username alongside the otpauth cell.
        return new() {
            Title = title,
            Username = username,
            Password = cell("password"),
            Urls = url is { Length: > 0 } ? [url] : [],
            Notes = cell("notes"),
            Tags = tags,
            Totp = CsvExport.Totp(cell("otpauth"), title, username),
            Omitted = omitted,
        };
    }

    /// <summary>
    /// Whether this mark is set. 1Password writes the boxes it means with
    /// these words: an empty one is absent, and any other word is named as an
    /// omission and read as not marked.
    /// </summary>
    private static bool Marked(string value, string part, List<ExportOmission> omitted) {
        switch (value) {
            case "true":
                return true;
            case "":
            case "false":
                return false;
            default:
                // The match is exact, so "True" or "1" lands here, is noted, and leaves the item
                // unmarked.
                omitted.Add(new ExportOmission(part, "1Password writes true or false here and no other value"));
                return false;
        }
    }
}
