/*
 * Turns a comma-separated password export into import items, recording everything left out.
 * Recognizes accepts a file whose first record holds every required column. Read takes the first
 * record as the header, maps column names to indexes and walks each later row. Blank rows and rows
 * under the recycle bin go to the shared omission list. Every other row becomes an item through a
 * local Cell lookup and gets its own omission list, to which Item adds icon and time notes. Folder
 * drops the top group, and Time reads the two time cells, recording a bad one instead of failing
 * the row.
 */
using System.Globalization;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Import;

/// <summary>Reads the comma-separated file KeePassXC exports: Group, Title, Username, Password, URL, Notes, TOTP, Icon and its two times.</summary>
sealed class KeePassXcCsvReader : IExportReader
{
	/// <summary>
	/// TOTP, Icon and the two times are not required, and Cell gives an empty string for any column
	/// the header lacks.
	/// </summary>
	private static readonly string[] _required = ["Group", "Title", "Username", "Password", "URL", "Notes"];
	/// <summary>
	/// Every column named here is consumed by Item or Folder, so only columns outside this set are
	/// handed to UnreadColumns.
	/// </summary>
	private static readonly HashSet<string> _read = new(StringComparer.Ordinal) { "Group", "Title", "Username", "Password", "URL", "Notes", "TOTP", "Icon", "Last Modified", "Created" };

	/// <summary>
	/// The forms KeePassXC writes a time in: in UTC with a Z, or with an hour:minute offset.
	/// </summary>
	private static readonly string[] _timeFormats = ["yyyy-MM-dd'T'HH:mm:ss'Z'", "yyyy-MM-dd'T'HH:mm:sszzz"];

	public string Format => "KeePassXC CSV";
	public int MaximumBytes => 32 * 1024 * 1024;

	/// <summary>
	/// KeePassXC writes no header that names it, so the test is a header that holds every column it always writes.
	/// </summary>
	public bool Recognizes(string fileName, ReadOnlySpan<byte> start)
	{
		var header = Csv.FirstRecord(start);

		// A null header means no first record could be read from the start bytes; extra columns
		// beyond the required ones do not stop recognition.
		return header is not null && _required.All(header.Contains);
	}

	/// <summary>The group KeePassXC's recycle bin is, the first folder of an item deleted into it.</summary>
	private const string _recycleBin = "Recycle Bin";

	public ExportContents Read(ReadOnlySpan<byte> file)
	{
		var records = CsvExport.Records(file);
		var columns = CsvExport.Columns(records[0].Fields, _required, StringComparer.Ordinal);
		var items = new List<ExportItem>();
		var omitted = new List<ExportOmission>();

		foreach (var record in records.Skip(1))
		{
			var allBlank = CsvExport.Empty(record);

			if (allBlank is not null)
			{
				omitted.Add(allBlank);

				continue;
			}

			// Folder drops the top group, so "Root/Recycle Bin/Old" gives ["Recycle Bin", "Old"]
			// and matches the pattern below.
			var folder = Folder(Cell("Group"));

			// An item in KeePassXC's recycle bin was deleted, so the import leaves it out.
			if (folder is [_recycleBin,.. _])
			{
				// The omission is named by the folder path and the title, such as "item Recycle
				// Bin/Old/Mail".
				omitted.Add(new ExportOmission($"item {string.Join('/', folder.Append(Cell("Title")))}", "it was in KeePassXC's recycle bin, which an import leaves behind, as it leaves a KeePass file's"));

				continue;
			}

			// Each item carries its own omission list, begun with the unread columns of its row.
			items.Add(Item(Cell, CsvExport.UnreadColumns(columns, record, _read, "KeePassXC")));

			// The local function reads the record of the current iteration, so Item never sees the
			// record or the column map.
			string Cell(string column) => columns.TryGetValue(column, out var index) ? record.Fields[index] : string.Empty;
		}

		return new(items, omitted);
	}

	/// <summary>One item, its values read from its record's cells by their column name.</summary>
	private static ExportItem Item(Func<string, string> cell, List<ExportOmission> omitted)
	{
		var title = cell("Title");
		var username = cell("Username");
		var url = cell("URL");

		// Any icon other than an empty cell or "0" is reported, since it is not carried into the
		// vault.
		if (cell("Icon") is not ("" or "0"))
			omitted.Add(new("icon", "an imported item gets KeePass's first icon, the key"));

		return new()
		{
			Title = title,
			Folder = Folder(cell("Group")),
			Username = username,
			Password = cell("Password"),
			Urls = url.Length is 0 ? [] : new[] { url },
			Notes = cell("Notes"),
			Totp = CsvExport.Totp(cell("TOTP"), title, username),
			Modified = Time(cell("Last Modified"), "Last Modified", omitted),
			Created = Time(cell("Created"), "Created", omitted),
			Omitted = omitted
		};
	}

	/// <summary>The item's group as its folder, which KeePassXC always leaves under a top group named for the file.</summary>
	private static string[] Folder(string group) => [.. group.Split('/', StringSplitOptions.RemoveEmptyEntries).Skip(1)];

	/// <summary>One of the two times, or no time when the cell is empty or not a time as KeePassXC writes one.</summary>
	private static DateTimeOffset? Time(string value, string column, List<ExportOmission> omitted)
	{
		if (value.Length is 0)
			return null;

		// Both formats carry a Z or an offset, which the parsed value keeps, and the invariant
		// culture keeps the machine's locale out of the parse.
		if (DateTimeOffset.TryParseExact(value, _timeFormats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var time))
			return time;

		// A bad time is recorded and gives null, so one malformed cell leaves the rest of the item
		// intact.
		omitted.Add(new($"{column} time", $"it is not a time as KeePassXC writes one, such as 2024-01-31T09:30:00Z, so the import's time is kept"));

		return null;
	}
}
