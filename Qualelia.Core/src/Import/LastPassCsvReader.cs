/*
 * Turns a comma-separated password export into import items, recording what it leaves out. Read
 * maps the header's columns, skips blank rows and empty-folder placeholder rows while recording
 * each, and passes every other row to Item through a local Cell lookup. Item takes an ordinary
 * row's cells as they stand. For a secure note it clears the placeholder url and, when the extra
 * begins with the note-type section, uses Expand to split the extra into named sections and
 * trailing notes. Those sections become a tag, the item's username, password or url, or hidden
 * fields. The fav column becomes a tag, and grouping is split on backslashes into folders.
 */
using Qualelia.Infrastructure;

namespace Qualelia.Core.Import;

/// <summary>Reads the comma-separated file Last Pass exports: url, username, password, extra, name, grouping, totp and fav, and secure notes whose form is written into the extra.</summary>
sealed class LastPassCsvReader : IExportReader
{
	/// <summary>The url Last Pass writes for a secure note or for an empty folder, neither of which is a site.</summary>
	private const string _secureNoteUrl = "http://sn", _emptyFolderUrl = "http://group";
	/// <summary>The folder Last Pass writes for an item outside any folder.</summary>
	private const string _noFolder = "(none)";
	/// <summary>The extra's section naming a secure note's form, and its notes section, which the extra holds last, after the fields.</summary>
	private const string _noteType = "NoteType", _notes = "Notes";
	/// <summary>The one extra field whose value runs over lines.</summary>
	private const string _privateKey = "Private Key";
	/// <summary>The tag an item marked as a favorite in the fav column gets.</summary>
	private const string _favoriteTag = "Favorite";

	/// <summary>
	/// totp and fav are optional; Cell gives an empty string when the header lacks them.
	/// </summary>
	private static readonly string[] _required = ["url", "username", "password", "extra", "name", "grouping"];
	private static readonly HashSet<string> _read = new(StringComparer.Ordinal) { "url", "username", "password", "totp", "extra", "name", "grouping", "fav" };
	/// <summary>The names of an SSH key form's sections, any of which ends the private key's lines.</summary>
	private static readonly HashSet<string> _sshKeyNames = new(StringComparer.Ordinal) { "Bit Strength", "Format", "Passphrase", "Private Key", "Public Key", "Hostname", "Date", "Notes" };

	public string Format => "LastPass CSV";
	public int MaximumBytes => 32 * 1024 * 1024;

	/// <summary>LastPass writes no header that names it, so the test is a header that holds every column it always writes.</summary>
	public bool Recognizes(string fileName, ReadOnlySpan<byte> start)
	{
		var header = Csv.FirstRecord(start);

		return header is not null && _required.All(header.Contains);
	}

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

			// The row LastPass writes for an empty folder, which holds no item.
			if (Cell("url") == _emptyFolderUrl)
			{
				omitted.Add(new(CsvExport.Named("folder", Cell("grouping")), "LastPass lists an empty folder this way, and an import makes a group only for an item in it"));

				continue;
			}

			items.Add(Item(Cell, CsvExport.UnreadColumns(columns, record, _read, "LastPass")));

			string Cell(string column) => columns.TryGetValue(column, out var index) ? record.Fields[index] : string.Empty;
		}

		return new(items, omitted);
	}

	/// <summary>One item, an ordinary password item's values read from its record's cells by their column name, or a secure note's read back from its url and extra.</summary>
	private static ExportItem Item(Func<string, string> cell, List<ExportOmission> omitted)
	{
		var name = cell("name");
		var username = cell("username");
		var password = cell("password");
		var url = cell("url");
		var extra = cell("extra");
		var tags = new List<string>();
		var fields = new List<ExportField>();

		// A secure note, its url Last Pass's placeholder rather than a site and its form's sections written into the extra.
		if (url == _secureNoteUrl)
		{
			// Clearing the placeholder keeps it out of the item's urls and lets a form's URL
			// section fill the url below.
			url = string.Empty;

			// An extra that does not begin with the note-type section stays whole as the item's
			// notes.
			if (extra.StartsWith($"{_noteType}:", StringComparison.Ordinal))
			{
				var (sections, notes) = Expand(extra);

				// From here the item's notes are only the text after the Notes section, or empty
				// when there is none.
				extra = notes;

				// A section with an empty value is dropped entirely, whatever its name.
				foreach (var pair in sections.Where(pair => pair.Value.Length > 0))
				{
					var (sectionName, sectionValue) = pair;

					switch (sectionName)
					{
						case _noteType:
							tags.Add(sectionValue);

							break;
						case "Language":
							omitted.Add(new("field Language", "it is the language of LastPass's form for the note, which qualelia does not keep"));

							break;
						// A form's Username, Password and URL fill the item's own where those are empty, and are kept as fields otherwise.
						case "Username" when username.Length is 0:
							// Sections arrive in written order, so once a Username section fills
							// the username, a later one fails the guard and falls to the default
							// case as a field.
							username = sectionValue;

							break;
						case "Password" when password.Length is 0:
							password = sectionValue;

							break;
						case "URL" when url.Length is 0:
							url = sectionValue;

							break;
						default:
							// Every other section, including a Username, Password or URL the item
							// already had, is kept as a hidden field under its section name.
							fields.Add(new(sectionName, sectionValue, Protect: true));

							break;
					}
				}
			}
		}

		// Only "1" marks a favorite; an empty cell or "0" adds nothing.
		switch (cell("fav"))
		{
			case "1":
				tags.Add(_favoriteTag);

				break;
			case "" or "0":
				break;
			default:
				omitted.Add(new("favorite mark", "LastPass marks a favorite with 1 and no other value"));

				break;
		}

		return new()
		{
			Title = name,
			Folder = Folder(cell("grouping")),
			Username = username,
			Password = password,
			Urls = url.Length is 0 ? [] : new[] { url },
			Notes = extra,
			Fields = fields,
			Tags = tags,
			Totp = CsvExport.Totp(cell("totp"), name, username),
			Omitted = omitted
		};
	}

	/// <summary>
	/// The extra's named sections, in the order written, each a line named by its text up to its first colon, plus the notes, the text after the Notes section's name. A line with no colon continues the section before it, and so, in an SSH key, does a line after the private key whose name is none of the key form's sections.
	/// </summary>
	private static (List<(string Name, string Value)> Sections, string Notes) Expand(string text)
	{
		// Lines are normalized to \n, and a trailing newline leaves an empty last line that body
		// excludes.
		var lines = text.Replace("\r\n", "\n", StringComparison.Ordinal).Split('\n');
		var body = lines[^1].Length is 0 ? lines.Length - 1 : lines.Length;
		// The SSH key form is recognized only when the first line is exactly this text.
		var sshKey = lines[0] is "NoteType:SSH Key";
		var sections = new List<(string Name, string Value)>();

		for (var index = 0; index < body; index++)
		{
			var line = lines[index];
			var colon = line.IndexOf(':', StringComparison.Ordinal);
			// A colonless line gets the empty name; as the first line it starts a section so
			// named, otherwise it continues the one before it. For example,
			// "NoteType:Server\nHostname:a\nNotes:one\ntwo" gives the sections NoteType and
			// Hostname and the notes "one\ntwo".
			var name = colon < 0 ? string.Empty : line[..colon];

			// A line that continues the section before it: one with no colon, or, in an SSH key, a private key's line whose colon names none of the key's sections.
			if (sections.Count > 0 && (colon < 0 || sshKey && sections[^1].Name is _privateKey && !_sshKeyNames.Contains(name)))
				sections[^1] = new(sections[^1].Name, sections[^1].Value + "\n" + line);
			else if (name == _notes)
				return (sections, string.Join('\n', lines[index..body])[(colon + 1)..]);
			else
				sections.Add(new(name, line[(colon + 1)..]));
		}

		// With no Notes section the notes are empty, even where the extra held other text.
		return (sections, string.Empty);
	}

	/// <summary>One item's grouping as its folders, none where it is empty or the one Last Pass writes for an item outside any folder.</summary>
	private static string[] Folder(string grouping) => grouping is "" or _noFolder ? [] : grouping.Split('\\', StringSplitOptions.RemoveEmptyEntries);
}
