/*
 * Turns a 1PUX archive's bytes into ExportContents in two guarded stages. Read first counts the
 * files the archive lists by scanning its ZIP end records and central headers directly. It then
 * opens the bytes with ZipArchive, refuses paths that escape or repeat, and hands the entries to a
 * Reading. Reading parses export.data once and walks its accounts, vaults and items, landing each
 * item's values on a Landing, which decides what fills the username, password and URL slots and
 * what becomes a field. Attachments are only queued during that walk and are unpacked after the
 * total size is checked. Everything not carried over is gathered as an ExportOmission, and
 * unpacked bytes are zeroed once read or when a later step fails.
 */
namespace Qualelia.Core.Import;

using System.Buffers.Binary;
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;

/// <summary>
/// Reads a 1Password 1PUX export, a ZIP of export.data, export.attributes and the files/ folder.
/// </summary>
internal sealed class OnePassword1PuxReader : IExportReader
{
	/// <summary>
	/// Cap on files in the archive, applied twice: to the raw count Listed gives before ZipArchive
	/// reads the directory, and to the entries ZipArchive then yields.
	/// </summary>
	internal const Int32 MaximumEntries = 10_000;

	/// <summary>
	/// 128 MiB: export.data's claimed unpacked length must not exceed this before it is unpacked
	/// into one array, which also keeps the Int32 cast in Unpack in range.
	/// </summary>
	internal const Int32 MaximumDataBytes = 128 << 20;

	/// <summary>
	/// 512 MiB: the cap on export.data plus every queued attachment, compared against the lengths
	/// the entries claim before any attachment is unpacked.
	/// </summary>
	internal const Int64 MaximumUnpackedBytes = 512L << 20;

	private const String _dataEntry = "export.data";

	/// <summary>
	/// Counted as taken from the start, so it is never noted as a loose file although nothing here
	/// reads it.
	/// </summary>
	private const String _attributesEntry = "export.attributes";

	/// <summary>
	/// Prefix of every attachment and vault avatar path; Attach builds
	/// files/{documentId}__{fileName}.
	/// </summary>
	private const String _filesFolder = "files/";

	/// <summary>
	/// Tag added when an item's favIndex is above zero.
	/// </summary>
	private const String _favoriteTag = "Favorite";

	/// <summary>
	/// Tag added when an item's state is archived.
	/// </summary>
	private const String _archivedTag = "Archived";

	private const String _source = "1Password";

	/// <summary>
	/// ZIP format signatures, each read as a little-endian UInt32 at the start of its record.
	/// </summary>
	private const UInt32 _localHeader = 0x04034B50;

	private const UInt32 _centralHeader = 0x02014B50;

	private const UInt32 _endRecord = 0x06054B50;

	/// <summary>
	/// Sits 20 bytes before the end record in a ZIP64 archive and gives where the ZIP64 end record
	/// starts.
	/// </summary>
	private const UInt32 _zip64Locator = 0x07064B50;

	private const UInt32 _zip64Record = 0x06064B50;

	/// <summary>Refuses a property repeated in one object.</summary>
	private static readonly JsonDocumentOptions _strict = new JsonDocumentOptions { AllowDuplicateProperties = false };

	/// <summary>1Password's category identifiers, each landing as a tag that names it.</summary>
	private static readonly Dictionary<String, String> _categories = new Dictionary<String, String>(StringComparer.Ordinal)
	{
		["001"] = "Login",
		["002"] = "Credit Card",
		["003"] = "Secure Note",
		["004"] = "Identity",
		["005"] = "Password",
		["006"] = "Document",
		["100"] = "Software License",
		["101"] = "Bank Account",
		["102"] = "Database",
		["103"] = "Driver License",
		["104"] = "Outdoor License",
		["105"] = "Membership",
		["106"] = "Passport",
		["107"] = "Reward Program",
		["108"] = "Social Security Number",
		["109"] = "Wireless Router",
		["110"] = "Server",
		["111"] = "Email Account",
		["112"] = "API Credential",
		["113"] = "Medical Record",
		["114"] = "SSH Key",
	};

	/// <summary>The members each object of the export may hold; any other member that holds something is
	/// noted as unread.</summary>
	private static readonly String[] _rootMembers      = [ "accounts" ];
	private static readonly String[] _accountMembers   = [ "attrs", "vaults" ];
	private static readonly String[] _vaultMembers     = [ "attrs", "items" ];
	private static readonly String[] _itemMembers      = [ "uuid", "favIndex", "createdAt", "updatedAt", "state", "categoryUuid", "overview", "details" ];
	/// <summary>
	/// Members listed here but read nowhere below, such as subtitle or ps, are neither landed nor
	/// noted.
	/// </summary>
	private static readonly String[] _overviewMembers = [ "title", "url", "urls", "tags", "subtitle", "ps", "pbe", "pgrng", "icons", "watchtowerExclusions" ];
	private static readonly String[] _urlMembers       = [ "label", "url", "mode" ];
	private static readonly String[] _detailsMembers   = [ "loginFields", "notesPlain", "password", "sections", "passwordHistory", "documentAttributes" ];
	private static readonly String[] _loginFieldMembers = [ "value", "id", "name", "fieldType", "type", "designation" ];
	private static readonly String[] _sectionMembers   = [ "title", "name", "fields", "hideAddAnotherField" ];
	/// <summary>
	/// Of these only title, id and value are read; the rest pass without a notice.
	/// </summary>
	private static readonly String[] _fieldMembers      = [ "title", "id", "value", "indexAtSource", "guarded", "multiline", "dontGenerate", "inputTraits", "clipboardFilter", "placeholder" ];
	private static readonly String[] _historyMembers   = [ "value", "time" ];
	private static readonly String[] _fileMembers       = [ "fileName", "documentId", "decryptedSize" ];
	private static readonly String[] _emailMembers      = [ "email_address", "provider" ];
	private static readonly String[] _addressMembers   = [ "street", "city", "state", "zip", "country" ];
	private static readonly String[] _sshKeyMembers    = [ "privateKey", "metadata" ];
	/// <summary>
	/// privateKey appears in both this list and _sshKeyMembers because SshKey reads it at both
	/// levels.
	/// </summary>
	private static readonly String[] _sshMetadataMembers = [ "privateKey", "publicKey", "fingerprint", "keyType" ];

	/// <summary>The earliest Unix time in whole seconds a DateTimeOffset holds.</summary>
	private static readonly Int64 _earliestSecond = DateTimeOffset.MinValue.ToUnixTimeSeconds();

	/// <summary>The latest Unix time in whole seconds a DateTimeOffset holds.</summary>
	private static readonly Int64 _latestSecond = DateTimeOffset.MaxValue.ToUnixTimeSeconds();

	public String Format => "1Password 1PUX";

	/// <summary>
	/// 256 MiB, a size limit reported through IExportReader; it lies between MaximumDataBytes and
	/// MaximumUnpackedBytes.
	/// </summary>
	public Int32 MaximumBytes => 256 << 20;

	/// <summary>A ZIP whose name ends in .1pux, or whose first file is one a 1PUX export holds.</summary>
	public Boolean Recognizes(String fileName, ReadOnlySpan<Byte> start)
	{
		// 30 bytes is a local file header's fixed part; anything shorter, or not opening with its
		// signature, is not taken for a ZIP whatever its name.
		if (start.Length < 30 || BinaryPrimitives.ReadUInt32LittleEndian(start) != _localHeader)
		{
			return false;
		}

		// A .1pux name in any letter case is enough once the bytes begin like a ZIP.
		if (fileName.EndsWith(".1pux", StringComparison.OrdinalIgnoreCase))
		{
			return true;
		}

		// The first local header gives its name's length at offset 26 and the name itself at offset 30.
		UInt16 nameLength = BinaryPrimitives.ReadUInt16LittleEndian(start.Slice(26));
		// When the name runs past the bytes given it is treated as empty, so the checks below
		// fail. Example: a nameLength of 11 needs at least 41 bytes before export.data can match.
		ReadOnlySpan<Byte> name = start.Length >= 30 + nameLength ? start.Slice(30, nameLength) : ReadOnlySpan<Byte>.Empty;
		return name.SequenceEqual("export.data"u8) || name.SequenceEqual("export.attributes"u8) || name.StartsWith("files/"u8);
	}

	/// <summary>
	/// Counts listed files before opening, copies the span to an array a stream can read, and
	/// zeroes that copy however the reading ends.
	/// </summary>
	public ExportContents Read(ReadOnlySpan<Byte> file)
	{
		// The count comes from the raw bytes, so an archive claiming too many files is refused
		// before ZipArchive builds its entry list.
		if (Listed(file) > MaximumEntries)
		{
			throw TooManyEntries();
		}

		// A span cannot back a stream, so the bytes are copied; this copy is the buffer zeroed
		// below.
		Byte[] bytes = file.ToArray();
		try
		{
			using MemoryStream memory = new MemoryStream(bytes, false);
			using ZipArchive archive = Open(memory);
			// Contents does all its unpacking inside this block, and Unpack copies each entry into
			// a new array, so zeroing this copy afterwards leaves the returned attachments intact.
			return new Reading(Entries(archive)).Contents();
		}
		finally
		{
			CryptographicOperations.ZeroMemory(bytes);
		}
	}

	/// <summary>How many files the archive lists: the most of what its end records claim and the central
	/// headers it actually holds, counted before the archive's directory is read.</summary>
	private static Int64 Listed(ReadOnlySpan<Byte> zip)
	{
		Int32 end = -1;
		// The end record takes 22 bytes and may be followed by a comment of up to 65,535 bytes, so
		// the search runs backwards over that span only; on input under 22 bytes the loop never
		// runs and end stays -1.
		for (Int32 offset = zip.Length - 22; offset >= Math.Max(0, zip.Length - 22 - UInt16.MaxValue); offset--)
		{
			if (BinaryPrimitives.ReadUInt32LittleEndian(zip.Slice(offset)) == _endRecord)
			{
				end = offset;
				break;
			}
		}

		if (end < 0)
		{
			throw new ExportFormatException("it is not a ZIP archive: it has no end of central directory record");
		}

		// Offset 10 of the end record holds the total number of entries as a 16-bit count.
		Int64 listed = BinaryPrimitives.ReadUInt16LittleEndian(zip.Slice(end + 10));
		// Offset 16 gives where the central directory starts; the headers actually found there are
		// counted as well, since the claimed count can understate them.
		Int32 headers = Headers(zip, BinaryPrimitives.ReadUInt32LittleEndian(zip.Slice(end + 16)));
		// A ZIP64 locator sits in the 20 bytes before the end record; its 8-byte field at offset 8
		// gives the ZIP64 record's position.
		if (end >= 20 && BinaryPrimitives.ReadUInt32LittleEndian(zip.Slice(end - 20)) == _zip64Locator)
		{
			UInt64 record = BinaryPrimitives.ReadUInt64LittleEndian(zip.Slice(end - 12));
			// The record must start with room for its 56 bytes and carry its signature, or the
			// ZIP64 values are ignored and only the 16-bit figures count. The bound also keeps the
			// Int32 casts in range.
			if (zip.Length >= 56 && record <= (UInt64)(zip.Length - 56) && BinaryPrimitives.ReadUInt32LittleEndian(zip.Slice((Int32)record)) == _zip64Record)
			{
				// Offset 32 of the ZIP64 record holds the 64-bit total entry count.
				UInt64 total = BinaryPrimitives.ReadUInt64LittleEndian(zip.Slice((Int32)record + 32));
				// Capped at one above the limit so a huge UInt64 cannot turn negative as Int64,
				// while still failing the check in Read.
				Int64 capped = (Int64)(total > MaximumEntries ? (UInt64)MaximumEntries + 1 : total);
				// 65,535 in the 16-bit field means the real count lives in the ZIP64 record, so
				// that count replaces it; otherwise the larger is kept. Example: 16-bit 3 and
				// ZIP64 20,000 give 10,001.
				listed = listed == UInt16.MaxValue ? capped : Math.Max(listed, capped);
				// Headers are also counted from the ZIP64 directory offset at 48, again keeping
				// the larger count.
				headers = Math.Max(headers, Headers(zip, BinaryPrimitives.ReadUInt64LittleEndian(zip.Slice((Int32)record + 48))));
			}
		}

		// The largest of the claimed and found counts is what Read compares with MaximumEntries.
		return Math.Max(listed, headers);
	}

	/// <summary>Counts the central directory headers from <paramref name="start"/> on, stopping past the cap.</summary>
	private static Int32 Headers(ReadOnlySpan<Byte> zip, UInt64 start)
	{
		Int32 count = 0;
		// The walk stops once the count passes MaximumEntries, when fewer than 46 bytes remain at
		// the offset, or when the bytes there are not a central header, so it returns at most
		// MaximumEntries + 1.
		for (UInt64 offset = start;
			count <= MaximumEntries && zip.Length >= 46 && offset <= (UInt64)(zip.Length - 46)
				&& BinaryPrimitives.ReadUInt32LittleEndian(zip.Slice((Int32)offset)) == _centralHeader;
			count++)
		{
			ReadOnlySpan<Byte> header = zip.Slice((Int32)offset);
			// A central header is 46 fixed bytes followed by a name, extra field and comment whose
			// lengths sit at offsets 28, 30 and 32. Example: lengths 11, 0 and 0 move the offset
			// by 57.
			offset += 46UL + BinaryPrimitives.ReadUInt16LittleEndian(header.Slice(28)) + BinaryPrimitives.ReadUInt16LittleEndian(header.Slice(30)) + BinaryPrimitives.ReadUInt16LittleEndian(header.Slice(32));
		}

		return count;
	}

	/// <summary>
	/// Turns ZipArchive's InvalidDataException on a malformed archive into the import's format
	/// error; leaveOpen is true, so the caller's using disposes the stream.
	/// </summary>
	private static ZipArchive Open(MemoryStream memory)
	{
		try
		{
			return new ZipArchive(memory, ZipArchiveMode.Read, true);
		}
		catch (InvalidDataException)
		{
			throw new ExportFormatException("it is not a ZIP archive qualelia reads");
		}
	}

	/// <summary>The archive's entries, refusing a path that leaves the archive and a path given twice.</summary>
	private static List<ZipArchiveEntry> Entries(ZipArchive archive)
	{
		List<ZipArchiveEntry> entries;
		try
		{
			// ZipArchive reads the central directory on first access to Entries, so damage there
			// surfaces here as InvalidDataException.
			entries = archive.Entries.ToList();
		}
		catch (InvalidDataException)
		{
			throw new ExportFormatException("its ZIP archive's central directory is damaged");
		}

		// Checked again on ZipArchive's own count, which can differ from what Listed counted.
		if (entries.Count > MaximumEntries)
		{
			throw TooManyEntries();
		}

		// Ordinal comparison: paths that differ only in letter case count as two files.
		HashSet<String> paths = new HashSet<String>(StringComparer.Ordinal);
		foreach (ZipArchiveEntry entry in entries)
		{
			if (Leaves(entry.FullName))
			{
				throw new ExportFormatException($"its ZIP archive holds {entry.FullName}, whose path leaves the archive");
			}

			// Refusing repeats lets Reading key the entries by path.
			if (!paths.Add(entry.FullName))
			{
				throw new ExportFormatException($"its ZIP archive holds two files at {entry.FullName}");
			}
		}

		return entries;
	}

	/// <summary>
	/// True for a rooted path starting with either slash, a path whose second character is a colon
	/// as in a drive letter, or any segment exactly .. split on either slash. Example: files/../x
	/// is refused; files/..x is not.
	/// </summary>
	private static Boolean Leaves(String path)
	{
		if (path.StartsWith('/') || path.StartsWith('\\') || (path.Length > 1 && path[1] == ':'))
		{
			return true;
		}

		return path.Split('/', '\\').Contains("..", StringComparer.Ordinal);
	}

	private static ExportFormatException TooManyEntries()
	{
		// The limit is formatted with the invariant culture, so it reads 10,000 on every machine.
		return new ExportFormatException(String.Create(CultureInfo.InvariantCulture, $"its ZIP archive lists more than {MaximumEntries:N0} files, the most qualelia reads of a 1PUX export"));
	}

	/// <summary>
	/// Callers check the entry's claimed length first, which bounds the Int32 cast and the
	/// allocation; a failed unpack zeroes the partly filled array before throwing.
	/// </summary>
	private static Byte[] Unpack(ZipArchiveEntry entry)
	{
		Byte[] bytes = new Byte[(Int32)entry.Length];
		if (Unpacked(entry, bytes))
		{
			return bytes;
		}

		CryptographicOperations.ZeroMemory(bytes);
		throw new ExportFormatException($"{entry.FullName} in its ZIP archive is damaged, or packed in a way qualelia does not unpack");
	}

	/// <summary>Whether the entry unpacks to exactly as many bytes as it claims.</summary>
	private static Boolean Unpacked(ZipArchiveEntry entry, Byte[] bytes)
	{
		try
		{
			using Stream stream = entry.Open();
			// Reads exactly the claimed length without throwing on a short stream, then requires
			// the stream to be used up. Example: an entry claiming 10 bytes that inflates to 12
			// reads 10, then ReadByte returns a byte, so it fails.
			return stream.ReadAtLeast(bytes, bytes.Length, false) == bytes.Length && stream.ReadByte() < 0;
		}
		catch (Exception exception) when (exception is InvalidDataException or NotSupportedException or IOException)
		{
			// Inflate errors, unsupported compression and stream errors all count as a failed
			// unpack; other exceptions propagate.
			return false;
		}
	}

	private static JsonDocument Parse(Byte[] json)
	{
		try
		{
			// Skips a three-byte UTF-8 byte order mark before parsing; _strict makes a repeated
			// property name a parse error too.
			return JsonDocument.Parse(json.AsMemory(json.AsSpan().StartsWith("\uFEFF"u8) ? 3 : 0), _strict);
		}
		catch (JsonException exception)
		{
			// JsonException gives a zero-based line, shown one-based; with no line the message
			// names no place.
			String at = exception.LineNumber is Int64 line
				? String.Create(CultureInfo.InvariantCulture, $" at line {line + 1}")
				: String.Empty;
			throw new ExportFormatException($"its export.data is not JSON qualelia reads{at}: a value is malformed or a name is given twice");
		}
	}

	/// <summary>The field's title, else its id, else "field", behind its section's title when it has one.</summary>
	private static String FieldName(String section, String title, String id)
	{
		String trimmedTitle = title.Trim();
		String trimmedId = id.Trim();
		// Example: section Server, a blank title and id port give Server_port; when every part is
		// blank the name is just field.
		String name = trimmedTitle.Length > 0 ? trimmedTitle : trimmedId.Length > 0 ? trimmedId : "field";
		String prefix = section.Trim();
		return prefix.Length > 0 ? prefix + "_" + name : name;
	}

	/// <summary>
	/// A Unix time in seconds as its UTC calendar day, such as 0 as 1970-01-01.
	/// </summary>
	private static String Day(Int64 seconds, String where)
	{
		return UnixTime(seconds, where).UtcDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
	}

	/// <summary>A YYYYMM value as YYYY-MM, any other number as it is.</summary>
	private static String Month(Int64 yearMonth)
	{
		// Example: 202403 becomes 2024-03, while 202413 (month 13) and 9912 (too small) come back
		// unchanged.
		if (yearMonth is >= 100001 and <= 999912 && yearMonth % 100 is >= 1 and <= 12)
		{
			return String.Create(CultureInfo.InvariantCulture, $"{yearMonth / 100}-{yearMonth % 100:D2}");
		}

		return yearMonth.ToString(CultureInfo.InvariantCulture);
	}

	private static DateTimeOffset UnixTime(Int64 seconds, String where)
	{
		// FromUnixTimeSeconds throws outside this range, so it is checked first and reported as a
		// format error naming the JSON path.
		if (seconds < _earliestSecond || seconds > _latestSecond)
		{
			throw new ExportFormatException($"{where} is not a time");
		}

		return DateTimeOffset.FromUnixTimeSeconds(seconds);
	}

	private static String Joined(String separator, params String[] parts)
	{
		// Empty parts are dropped before joining, so no separator is doubled or left dangling.
		return String.Join(separator, parts.Where(part => part.Length > 0));
	}

	private static String Named(String kind, String name)
	{
		// Example: kind vault and name Work give vault Work; an empty name gives a vault with no
		// name.
		return name.Length != 0 ? kind + " " + name : "a " + kind + " with no name";
	}

	/// <summary>Each member of <paramref name="element"/> outside <paramref name="known"/> that holds something.</summary>
	private static IEnumerable<ExportOmission> Unknown(JsonElement element, String[] known, String prefix)
	{
		// Only members with content are reported, so an unknown member that is false, null or
		// empty is dropped silently; the prefix names where it was found, such as overview.
		return element.EnumerateObject()
			.Where(member => !known.Contains(member.Name, StringComparer.Ordinal) && Holds(member.Value))
			.Select(member => new ExportOmission(prefix + member.Name, "qualelia does not read this part of a 1Password export"));
	}

	/// <summary>Whether a value holds anything: false, null, and empty text, lists and objects hold nothing.</summary>
	private static Boolean Holds(JsonElement value)
	{
		// true and every number, zero included, count as holding something.
		return value.ValueKind switch
		{
			JsonValueKind.False or JsonValueKind.Null => false,
			JsonValueKind.String => value.GetString()!.Length > 0,
			JsonValueKind.Array => value.GetArrayLength() > 0,
			JsonValueKind.Object => value.EnumerateObject().Any(),
			_ => true,
		};
	}

	private static void RequireObject(JsonElement element, String where)
	{
		if (element.ValueKind != JsonValueKind.Object)
		{
			throw new ExportFormatException($"{where} is not a JSON object");
		}
	}

	/// <summary>
	/// A missing member and a JSON null both read as empty text; any other non-string throws,
	/// naming the path built by Join.
	/// </summary>
	private static String Text(JsonElement element, String member, String where)
	{
		if (!element.TryGetProperty(member, out JsonElement value))
		{
			return String.Empty;
		}

		return TextOf(value, Join(where, member));
	}

	private static String TextOf(JsonElement value, String where)
	{
		return value.ValueKind switch
		{
			JsonValueKind.String => value.GetString()!,
			JsonValueKind.Null => String.Empty,
			_ => throw new ExportFormatException($"{where} is not text"),
		};
	}

	/// <summary>
	/// A missing member or null gives null; a fraction or a number outside Int64 throws as not a
	/// whole number.
	/// </summary>
	private static Int64? Whole(JsonElement element, String member, String where)
	{
		if (!element.TryGetProperty(member, out JsonElement value))
		{
			return null;
		}

		return WholeOf(value, Join(where, member));
	}

	private static Int64? WholeOf(JsonElement value, String where)
	{
		if (value.ValueKind == JsonValueKind.Null)
		{
			return null;
		}

		if (value.ValueKind != JsonValueKind.Number || !value.TryGetInt64(out Int64 whole))
		{
			throw new ExportFormatException($"{where} is not a whole number");
		}

		return whole;
	}

	/// <summary>
	/// Whole's null passes through as no time; a whole number outside DateTimeOffset's range
	/// throws.
	/// </summary>
	private static DateTimeOffset? Time(JsonElement element, String member, String where)
	{
		if (Whole(element, member, where) is not Int64 seconds)
		{
			return null;
		}

		return UnixTime(seconds, Join(where, member));
	}

	/// <summary>
	/// Missing or null gives null; anything else must be an object or the read fails.
	/// </summary>
	private static JsonElement? OptionalObject(JsonElement element, String member, String where)
	{
		if (!element.TryGetProperty(member, out JsonElement value) || value.ValueKind == JsonValueKind.Null)
		{
			return null;
		}

		RequireObject(value, Join(where, member));
		return value;
	}

	/// <summary>The objects of a list member with each one's path, skipping nulls.</summary>
	private static IEnumerable<(JsonElement Element, String Where)> Objects(JsonElement element, String member, String where)
	{
		List<JsonElement> list = ListOf(element, member, where);
		for (Int32 index = 0; index < list.Count; index++)
		{
			// Each path is built before the null check, so indexes keep counting nulls:
			// accounts[2] stays accounts[2] even when accounts[1] is null.
			String at = String.Create(CultureInfo.InvariantCulture, $"{Join(where, member)}[{index}]");
			if (list[index].ValueKind != JsonValueKind.Null)
			{
				RequireObject(list[index], at);
				yield return (list[index], at);
			}
		}
	}

	/// <summary>
	/// Missing or null gives an empty list and a non-array throws; the elements are copied into a
	/// list so callers can index them.
	/// </summary>
	private static List<JsonElement> ListOf(JsonElement element, String member, String where)
	{
		if (!element.TryGetProperty(member, out JsonElement list) || list.ValueKind == JsonValueKind.Null)
		{
			return [];
		}

		if (list.ValueKind != JsonValueKind.Array)
		{
			throw new ExportFormatException($"{Join(where, member)} is not a list");
		}

		return [.. list.EnumerateArray()];
	}

	/// <summary>
	/// Builds a JSON path with no leading dot at the root: an empty path joined with accounts gives
	/// accounts.
	/// </summary>
	private static String Join(String where, String member)
	{
		return where.Length != 0 ? where + "." + member : member;
	}

	/// <summary>Reads one export's archive: parses export.data once, then unpacks the attachments its items
	/// name only when the whole export stays within the size cap, so a damaged export yields nothing.</summary>
	private sealed class Reading
	{
		/// <summary>The largest attachment that lands.</summary>
		private const Int64 _maximumAttachmentBytes = 5L << 20;

		/// <summary>Each attachment list with the archive file and name it waits for, unpacked once the walk is over.</summary>
		private readonly List<(List<ExportAttachment> Attachments, ZipArchiveEntry File, String Name)> _pending = [];

		/// <summary>Everything of the export that lands on no item.</summary>
		private readonly List<ExportOmission> _unread = new List<ExportOmission>();

		/// <summary>The archive's entries, in file order.</summary>
		private readonly List<ZipArchiveEntry> _entries;

		/// <summary>The archive's entries by their full path.</summary>
		private readonly Dictionary<String, ZipArchiveEntry> _byPath;

		/// <summary>The paths some part of the export has taken.</summary>
		private readonly HashSet<String> _taken;

		/// <summary>Starts a reading of the archive's entries, each checked not to leave the export.</summary>
		internal Reading(List<ZipArchiveEntry> entries)
		{
			_entries = entries;
			// Entries refused repeated paths under the same ordinal comparison, so ToDictionary
			// meets no duplicate key.
			_byPath = entries.ToDictionary(entry => entry.FullName, StringComparer.Ordinal);
			// export.data and export.attributes start as taken, so neither is ever listed as a
			// loose file.
			_taken = new HashSet<String>(StringComparer.Ordinal) { _dataEntry, _attributesEntry };
		}

		/// <summary>Reads export.data's items and the attachments they name, noting every part left out.</summary>
		internal ExportContents Contents()
		{
			if (!_byPath.TryGetValue(_dataEntry, out ZipArchiveEntry? data))
			{
				throw new ExportFormatException($"it holds no {_dataEntry}, which every 1PUX export holds");
			}

			// Checked on the claimed length before unpacking; Unpack then refuses an entry whose
			// real length differs.
			if (data.Length > MaximumDataBytes)
			{
				throw new ExportFormatException($"its {_dataEntry} unpacks to more than {MaximumDataBytes / (1 << 20)} MiB, the most qualelia reads");
			}

			Byte[] bytes = Unpack(data);
			List<ExportItem> items;
			try
			{
				using JsonDocument document = Parse(bytes);
				// Accounts walks every item and only queues attachments in _pending; nothing
				// beyond export.data is unpacked yet.
				items = Accounts(document.RootElement);
			}
			finally
			{
				// The document is disposed by its using first, then the raw JSON bytes are zeroed
				// even when the walk throws.
				CryptographicOperations.ZeroMemory(bytes);
			}

			// Claimed lengths are summed only after the whole walk, so an export over the cap
			// fails before any attachment is unpacked. Example: 100 MiB of data plus 420 MiB of
			// attachments exceeds 512 MiB.
			if (data.Length + _pending.Sum(pending => pending.File.Length) > MaximumUnpackedBytes)
			{
				throw new ExportFormatException($"it unpacks to more than {MaximumUnpackedBytes / (1 << 20)} MiB, the most qualelia reads of a 1PUX export");
			}

			UnpackAttachments();

			// Any file no part of the export took is reported, except directory entries whose
			// names end in a slash; files of trashed items land here too, since their attachments
			// are never queued.
			_unread.AddRange(_entries.Where(entry => !_taken.Contains(entry.FullName) && !entry.FullName.EndsWith('/'))
				.Select(entry => new ExportOmission($"file {entry.FullName}", "no item the import copies holds it")));
			// Added to every result, whatever the archive holds.
			_unread.Add(new ExportOmission("passkeys", "1Password leaves every passkey out of a 1PUX export"));
			return new ExportContents(items, _unread);
		}

		/// <summary>Unpacks every pending attachment onto its item, zeroing the ones already unpacked if one
		/// file will not unpack.</summary>
		private void UnpackAttachments()
		{
			List<ExportAttachment> made = [];
			try
			{
				// Each attachment is appended to the very list its ExportItem already holds, so
				// items gain attachments after they are built.
				foreach ((List<ExportAttachment> attachments, ZipArchiveEntry file, String name) in _pending)
				{
					ExportAttachment attachment = new ExportAttachment(name, Unpack(file));
					made.Add(attachment);
					attachments.Add(attachment);
				}
			}
			catch
			{
				// On any failure the attachments already unpacked are zeroed before the exception
				// is rethrown, and the items holding them are never returned.
				foreach (ExportAttachment attachment in made)
				{
					attachment.Zero();
				}
				throw;
			}
		}

		/// <summary>Walks every account through export.data's object of accounts, its vaults, then its items.</summary>
		private List<ExportItem> Accounts(JsonElement root)
		{
			if (root.ValueKind != JsonValueKind.Object)
			{
				throw new ExportFormatException("its export.data is not a JSON object");
			}

			// A root with no accounts member is refused, while an accounts member that is null
			// passes and yields no items.
			if (!root.TryGetProperty("accounts", out JsonElement _))
			{
				throw new ExportFormatException("its export.data has no accounts list");
			}

			// With more than one account, each vault's folder sits under its account's name.
			List<(JsonElement Element, String Where)> accounts = OnePassword1PuxReader.Objects(root, "accounts", String.Empty).ToList();
			List<ExportItem> items = [];
			foreach ((JsonElement account, String place) in accounts)
			{
				// An account's name comes only from attrs.accountName; with no attrs it is empty.
				String name = OnePassword1PuxReader.OptionalObject(account, "attrs", place) is JsonElement attrs
					? OnePassword1PuxReader.Text(attrs, "accountName", OnePassword1PuxReader.Join(place, "attrs"))
					: String.Empty;
				foreach ((JsonElement vault, String vaultPlace) in OnePassword1PuxReader.Objects(account, "vaults", place))
				{
					JsonElement? attrsElement = OnePassword1PuxReader.OptionalObject(vault, "attrs", vaultPlace);
					String attrsWhere = OnePassword1PuxReader.Join(vaultPlace, "attrs");
					String title = attrsElement is JsonElement vaultAttrs
						? OnePassword1PuxReader.Text(vaultAttrs, "name", attrsWhere)
						: String.Empty;

					// Example: with two accounts, vault Private of account Home lands in folder
					// [Home, Private]; with one account the folder is just [Private].
					IReadOnlyList<String> folder = accounts.Count > 1 ? [ name, title ] : [ title ];
					foreach ((JsonElement element, String where) in OnePassword1PuxReader.Objects(vault, "items", vaultPlace))
					{
						if (Item(element, where, folder) is ExportItem item)
						{
							items.Add(item);
						}
					}

					// Vault attributes are read after the vault's items, and the unknown members
					// of vault, account and root after their children, so notices follow that
					// order.
					if (attrsElement is JsonElement attrsReady)
					{
						VaultAttributes(attrsReady, attrsWhere, OnePassword1PuxReader.Named("vault", title));
					}
					_unread.AddRange(OnePassword1PuxReader.Unknown(vault, _vaultMembers, vaultPlace + '.'));
				}
				_unread.AddRange(OnePassword1PuxReader.Unknown(account, _accountMembers, place + '.'));
			}
			_unread.AddRange(OnePassword1PuxReader.Unknown(root, _rootMembers, String.Empty));
			return items;
		}

		/// <summary>Notes each of a vault's attributes qualelia has no home for: a description and an icon.</summary>
		private void VaultAttributes(JsonElement attrs, String where, String vault)
		{
			if (OnePassword1PuxReader.Text(attrs, "desc", where).Length > 0)
			{
				_unread.Add(new ExportOmission($"description of {vault}", "qualelia keeps no description for a group"));
			}

			// The avatar's file is taken, so it is not noted again as a loose file.
			String avatar = OnePassword1PuxReader.Text(attrs, "avatar", where);
			if (avatar != null && avatar.Length > 0)
			{
				_taken.Add(_filesFolder + avatar);
				_unread.Add(new ExportOmission($"icon of {vault}", "qualelia keeps no icon for a group"));
			}
		}

		/// <summary>One item's landed entry, null for one 1Password has moved to its Recently Deleted.</summary>
		private ExportItem? Item(JsonElement element, String where, IReadOnlyList<String> folder)
		{
			// The title is read before the state so the notice for a trashed item can name it.
			JsonElement? overviewObject = OnePassword1PuxReader.OptionalObject(element, "overview", where);
			String place = OnePassword1PuxReader.Join(where, "overview");
			String title = overviewObject is JsonElement overview
				? OnePassword1PuxReader.Text(overview, "title", place)
				: String.Empty;

			String state = OnePassword1PuxReader.Text(element, "state", where);

			// A trashed item lands nothing and none of its other members are read or checked, so
			// its attachments are never queued.
			if (state == "trashed")
			{
				_unread.Add(new ExportOmission(OnePassword1PuxReader.Named("item", title), "it is in 1Password's Recently Deleted"));
				return null;
			}

			Landing landing = new Landing();
			// Unknown item members are noted with no prefix, unlike those of nested objects.
			landing.Omitted.AddRange(OnePassword1PuxReader.Unknown(element, _itemMembers, String.Empty));
			if (overviewObject is JsonElement overviewElement)
			{
				Overview(landing, overviewElement, place);
			}

			String category = OnePassword1PuxReader.Text(element, "categoryUuid", where);

			// An empty or missing categoryUuid adds neither a tag nor a notice.
			if (!String.IsNullOrEmpty(category))
			{
				if (OnePassword1PuxReader._categories.TryGetValue(category, out String? known))
				{
					landing.Tags.Add(known);
				}
				else
				{
					landing.Omitted.Add(new ExportOmission($"category {category}", "qualelia does not know this 1Password category, so no tag names it"));
				}
			}

			// Only a whole favIndex above zero tags the item; zero, negatives, null or a missing
			// member do not, and a non-integer throws.
			if (OnePassword1PuxReader.Whole(element, "favIndex", where) is > 0)
			{
				landing.Tags.Add(OnePassword1PuxReader._favoriteTag);
			}

			// A missing state reads as empty and is treated like active.
			switch (state)
			{
				case "archived":
					landing.Tags.Add(OnePassword1PuxReader._archivedTag);
					break;
				case "":
				case "active":
					break;
				default:
					landing.Omitted.Add(new ExportOmission($"state {state}", "qualelia does not know this 1Password item state"));
					break;
			}

			JsonElement? detailsElement = OnePassword1PuxReader.OptionalObject(element, "details", where);
			String detailsPlace = OnePassword1PuxReader.Join(where, "details");
			String notes = String.Empty;
			if (detailsElement is JsonElement details)
			{
				// Notes are read before Details and passed on to History, which copies them into
				// every version.
				notes = OnePassword1PuxReader.Text(details, "notesPlain", detailsPlace);
				Details(landing, details, detailsPlace);
			}

			// Only an item's first TOTP lands.
			for (Int32 extra = 1; extra < landing.Totps.Count; extra++)
			{
				// Example: three totp fields note TOTP 2 and TOTP 3.
				landing.Omitted.Add(new ExportOmission($"TOTP {extra + 1}", "qualelia and KeePassXC compute one TOTP per item, so only the item's first lands"));
			}

			// History runs after Details so each version can take the username and first URL that
			// Overview and Details landed.
			List<ExportVersion> history = detailsElement is JsonElement detailsReady
				? History(landing, detailsReady, detailsPlace, notes)
				: [];

			return new ExportItem
			{
				Title = title,
				Folder = folder,
				Username = landing.Username,
				Password = landing.Password,
				Urls = landing.Urls,
				Notes = notes,
				Fields = landing.Fields,
				Tags = landing.Tags,
				Totp = landing.Totps.Count > 0 ? CsvExport.Totp(landing.Totps[0], title, landing.Username) : String.Empty,
				Attachments = landing.Attachments,
				History = history,
				Created = OnePassword1PuxReader.Time(element, "createdAt", where),
				Modified = OnePassword1PuxReader.Time(element, "updatedAt", where),
				Omitted = landing.Omitted,
			};
		}

		/// <summary>Reads overview: the item's URLs and tags, noting what qualelia keeps no place for.</summary>
		private static void Overview(Landing landing, JsonElement overview, String where)
		{
			// Unknown overview members are prefixed overview. whatever the path in where.
			landing.Omitted.AddRange(OnePassword1PuxReader.Unknown(overview, _overviewMembers, "overview."));

			// The single url member, when not blank, always comes first, before any URL from urls.
			if (OnePassword1PuxReader.Text(overview, "url", where) is String primary && primary.Length > 0)
			{
				landing.Urls.Add(primary);
			}

			foreach ((JsonElement url, String place) in OnePassword1PuxReader.Objects(overview, "urls", where))
			{
				landing.Omitted.AddRange(OnePassword1PuxReader.Unknown(url, _urlMembers, "url."));
				String address = OnePassword1PuxReader.Text(url, "url", place);
				if (address != null && address.Length > 0)
				{
					// A URL some other member named lands once.
					if (!landing.Urls.Contains(address, StringComparer.Ordinal))
					{
						landing.Urls.Add(address);
					}

					// position is the URL's one-based place in Urls, so a repeated URL's notices
					// name the place where it first landed.
					Int32 position = landing.Urls.IndexOf(address) + 1;
					// A label of website, in any letter case, is not noted.
					if (OnePassword1PuxReader.Text(url, "label", place) is String label && label.Length > 0
						&& !String.Equals(label, "website", StringComparison.OrdinalIgnoreCase))
					{
						landing.Omitted.Add(new ExportOmission($"label of URL {position}", "qualelia keeps no label for a URL"));
					}

					// Any mode but "default" changes 1Password's autofill, which qualelia has no setting for.
					if (OnePassword1PuxReader.Text(url, "mode", place) is String mode && mode.Length > 0 && mode != "default")
					{
						landing.Omitted.Add(new ExportOmission($"autofill setting of URL {position}", "qualelia keeps no autofill setting for a URL"));
					}
				}
			}

			// Every tag must be text or null; a number or object among them fails the read, and
			// blank tags are skipped.
			List<System.Text.Json.JsonElement> tags = OnePassword1PuxReader.ListOf(overview, "tags", where);
			for (Int32 index = 0; index < tags.Count; index++)
			{
				String at = OnePassword1PuxReader.Join(where, "tags") + '[' + index + ']';
				String tag = OnePassword1PuxReader.TextOf(tags[index], at);
				if (tag != null && tag.Length > 0)
				{
					landing.Tags.Add(tag);
				}
			}

			if (overview.TryGetProperty("icons", out _) && OnePassword1PuxReader.Holds(overview.GetProperty("icons")))
			{
				landing.Omitted.Add(new ExportOmission("icon", "qualelia sets no item's icon"));
			}
			// Watchtower exclusions are noted only when at least one member is literally true.
			if (OnePassword1PuxReader.OptionalObject(overview, "watchtowerExclusions", where) is JsonElement exclusions
				&& exclusions.EnumerateObject().Any(exclusion => exclusion.Value.ValueKind == JsonValueKind.True))
			{
				landing.Omitted.Add(new ExportOmission("Watchtower exclusions", "qualelia keeps the recommendations you dismiss on each computer"));
			}
		}

		/// <summary>Reads details: the login fields, the password, the sections' fields and the document.</summary>
		/// <param name="landing">Takes whatever lands on the entry.</param>
		/// <param name="where">The JSON path to the value, quoted in a notice's place; "" at the export's root.</param>
		private void Details(Landing landing, JsonElement details, String where)
		{
			landing.Omitted.AddRange(OnePassword1PuxReader.Unknown(details, _detailsMembers, "details."));
			List<(String Name, String Value, Boolean Protect)> named = [];
			// Designated login fields land during this walk; the others wait in named so they land
			// after details.password.
			foreach ((JsonElement login, String place) in OnePassword1PuxReader.Objects(details, "loginFields", where))
			{
				landing.Omitted.AddRange(OnePassword1PuxReader.Unknown(login, _loginFieldMembers, "loginField."));
				String value = OnePassword1PuxReader.Text(login, "value", place);
				String type = OnePassword1PuxReader.Text(login, "fieldType", place);
				String kind = type is { Length: > 0 } ? type : OnePassword1PuxReader.Text(login, "type", place); // type when no fieldType is given

				// The designation is passed through InvariantUpper.Of and compared with USERNAME
				// and PASSWORD; any other result, empty included, makes a named field.
				switch (InvariantUpper.Of(OnePassword1PuxReader.Text(login, "designation", place)))
				{
					case "USERNAME":
						// Put's name check ignores case, so username targets the UserName slot.
						landing.Put("username", value);
						break;
					case "PASSWORD":
						landing.Put("password", value, true);
						break;
					default:
						// Named by the login field's name, else its id, else field; a kind of P
						// marks it protected.
						named.Add((OnePassword1PuxReader.FieldName(String.Empty, OnePassword1PuxReader.Text(login, "name", place), OnePassword1PuxReader.Text(login, "id", place)), value, kind == "P"));
						break;
				}
			}

			// details.password lands after any designated password: equal text lands nothing,
			// different text becomes a protected field named password. Example: a login password
			// a1 and details.password b2 leave Password a1 and a field password holding b2.
			landing.Put("password", OnePassword1PuxReader.Text(details, "password", where), true);

			// Login fields with no designation land after the password, protected when their type is P.
			foreach ((String name, String value, Boolean protect) in named)
			{
				landing.Put(name, value, protect);
			}

			// Section fields land after the login fields and details.password, so they fill a
			// standard slot only when it is still empty and their name, section prefix included,
			// matches it.
			foreach ((JsonElement section, String place) in OnePassword1PuxReader.Objects(details, "sections", where))
			{
				landing.Omitted.AddRange(OnePassword1PuxReader.Unknown(section, _sectionMembers, "section."));
				String title = OnePassword1PuxReader.Text(section, "title", place);
				foreach ((JsonElement field, String fieldPlace) in OnePassword1PuxReader.Objects(section, "fields", place))
				{
					Field(landing, field, fieldPlace, title);
				}
			}

			// A document item's file is queued like a file field, with notices prefixed
			// documentAttributes.
			if (OnePassword1PuxReader.OptionalObject(details, "documentAttributes", where) is JsonElement document)
			{
				Attach(landing, document, OnePassword1PuxReader.Join(where, "documentAttributes"), "documentAttributes.");
			}
		}

		/// <summary>Lands one section field by the type its value names.</summary>
		private void Field(Landing landing, JsonElement field, String where, String section)
		{
			landing.Omitted.AddRange(OnePassword1PuxReader.Unknown(field, _fieldMembers, "field."));
			String name = OnePassword1PuxReader.FieldName(section, OnePassword1PuxReader.Text(field, "title", where), OnePassword1PuxReader.Text(field, "id", where));
			// A field whose value is missing, null or an empty object lands nothing and adds no
			// notice.
			if (OnePassword1PuxReader.OptionalObject(field, "value", where) is not JsonElement typed || !typed.EnumerateObject().Any())
			{
				return;
			}

			// Only the value's first member is read; any other that holds something is noted.
			String valuePath = OnePassword1PuxReader.Join(where, "value");
			JsonProperty choice = typed.EnumerateObject().First();
			JsonElement body = choice.Value;
			String path = OnePassword1PuxReader.Join(valuePath, choice.Name);
			landing.Omitted.AddRange(typed.EnumerateObject().Skip(1)
				.Where(other => OnePassword1PuxReader.Holds(other.Value))
				.Select(other => new ExportOmission($"value.{other.Name}", "qualelia does not read this part of a 1Password export")));
			// The member's name picks how the value lands. Example: a value of concealed s3 lands
			// s3 as a protected field; a value of menu x lands x unprotected.
			switch (choice.Name)
			{
			case "string":
			case "gender": case "url": case "phone": case "menu": case "creditCardType":
				landing.Put(name, OnePassword1PuxReader.TextOf(body, path));
				break;
			case "concealed":
			case "creditCardNumber":
				landing.Put(name, OnePassword1PuxReader.TextOf(body, path), true);
				break;
			// TOTP texts are gathered rather than landed; Item computes from the first and notes
			// the rest.
			case "totp":
				if (OnePassword1PuxReader.TextOf(body, path) is String totp && totp.Length > 0)
				{
					landing.Totps.Add(totp);
				}
				break;
			// A date is Unix seconds shown as its UTC day; a null lands nothing.
			case "date":
				if (OnePassword1PuxReader.WholeOf(body, path) is Int64 timestamp)
				{
					landing.Put(name, OnePassword1PuxReader.Day(timestamp, path));
				}
				break;
			// A monthYear is a YYYYMM number formatted by Month; a null lands nothing.
			case "monthYear":
				if (OnePassword1PuxReader.WholeOf(body, path) is Int64 month)
				{
					landing.Put(name, OnePassword1PuxReader.Month(month));
				}
				break;
			case "email":
				Email(landing, name, body, path);
				break;
			case "address":
				Address(landing, name, body, path);
				break;
			case "sshKey":
				SshKey(landing, name, section, body, path);
				break;
			// A null file lands nothing; an object is queued by Attach with notices prefixed file.
			case "file":
				if (body.ValueKind != JsonValueKind.Null)
				{
					OnePassword1PuxReader.RequireObject(body, path);
					Attach(landing, body, path, "file.");
				}
				break;
			// A reference that holds anything is noted on the field; its target is not followed.
			case "reference":
				if (OnePassword1PuxReader.Holds(body))
				{
					landing.Omitted.Add(new ExportOmission(OnePassword1PuxReader.Named("field", name), "it links to another 1Password item, which lands in its own right"));
				}
				break;
			default: // An unknown type's text lands protected; anything else it holds is noted.
				if (body.ValueKind == JsonValueKind.String)
				{
					landing.Put(name, body.GetString()!, true);
				}
				else if (OnePassword1PuxReader.Holds(body))
				{
					landing.Omitted.Add(new ExportOmission(OnePassword1PuxReader.Named("field", name), $"qualelia does not read 1Password's {choice.Name} field"));
				}
				break;
			}
		}

		/// <summary>Lands an email field: plain text as it is, an object as its address and its provider.</summary>
		private static void Email(Landing landing, String name, JsonElement value, String where)
		{
			// A null email reads as empty text, which Put then drops.
			if (value.ValueKind is JsonValueKind.String or JsonValueKind.Null)
			{
				landing.Put(name, OnePassword1PuxReader.TextOf(value, where));
				return;
			}

			OnePassword1PuxReader.RequireObject(value, where);
			landing.Omitted.AddRange(OnePassword1PuxReader.Unknown(value, _emailMembers, "email."));
			landing.Put(name, OnePassword1PuxReader.Text(value, "email_address", where));
			// The provider lands as its own field named after the field plus provider; an empty
			// provider lands nothing.
			landing.Put(name + " provider", OnePassword1PuxReader.Text(value, "provider", where));
		}

		/// <summary>Lands the whole address: the street, then city, state and zip, then the country, a line each.</summary>
		private static void Address(Landing landing, String name, JsonElement value, String where)
		{
			if (value.ValueKind == JsonValueKind.Null)
			{
				return;
			}

			OnePassword1PuxReader.RequireObject(value, where);
			landing.Omitted.AddRange(OnePassword1PuxReader.Unknown(value, _addressMembers, "address."));
			// Example: street 1 Main St, city Springfield, no state, zip 12345 and no country give
			// 1 Main St, then Springfield, 12345 on a second line; blank parts leave no stray
			// commas or lines.
			String locality = OnePassword1PuxReader.Joined(", ", OnePassword1PuxReader.Text(value, "city", where), OnePassword1PuxReader.Joined(" ", OnePassword1PuxReader.Text(value, "state", where), OnePassword1PuxReader.Text(value, "zip", where)));
			landing.Put(name, OnePassword1PuxReader.Joined("\n", OnePassword1PuxReader.Text(value, "street", where), locality, OnePassword1PuxReader.Text(value, "country", where)));
		}

		/// <summary>Lands the private key protected, and the public key, fingerprint and key type each as its
		/// own field named by the section.</summary>
		private static void SshKey(Landing landing, String name, String section, JsonElement value, String where)
		{
			if (value.ValueKind == JsonValueKind.Null)
			{
				return;
			}

			OnePassword1PuxReader.RequireObject(value, where);
			landing.Omitted.AddRange(OnePassword1PuxReader.Unknown(value, _sshKeyMembers, "sshKey."));
			String privateKey = OnePassword1PuxReader.Text(value, "privateKey", where);
			// Without metadata only the outer privateKey lands, protected.
			if (OnePassword1PuxReader.OptionalObject(value, "metadata", where) is not JsonElement metadata)
			{
				landing.Put(name, privateKey, true);
				return;
			}

			String path = OnePassword1PuxReader.Join(where, "metadata");
			String metadataKey = OnePassword1PuxReader.Text(metadata, "privateKey", path);
			landing.Omitted.AddRange(OnePassword1PuxReader.Unknown(metadata, _sshMetadataMembers, "sshKey.metadata."));

			// The metadata's private key lands first; the outer one lands too only when its text
			// differs, and Free numbers it when the first took the name.
			landing.Put(name, metadataKey, true);
			if (privateKey != metadataKey)
			{
				landing.Put(name, privateKey, true);
			}

			// These names carry the section prefix but not the field's own title. Example: section
			// Git gives Git_public key, Git_fingerprint and Git_key type.
			landing.Put(OnePassword1PuxReader.FieldName(section, "public key", String.Empty), OnePassword1PuxReader.Text(metadata, "publicKey", path));
			landing.Put(OnePassword1PuxReader.FieldName(section, "fingerprint", String.Empty), OnePassword1PuxReader.Text(metadata, "fingerprint", path));
			landing.Put(OnePassword1PuxReader.FieldName(section, "key type", String.Empty), OnePassword1PuxReader.Text(metadata, "keyType", path));
		}

		/// <summary>Finds the file under files/ and queues it as an attachment under its own name.</summary>
		private void Attach(Landing landing, JsonElement file, String where, String prefix)
		{
			landing.Omitted.AddRange(OnePassword1PuxReader.Unknown(file, _fileMembers, prefix));

			String name = OnePassword1PuxReader.Text(file, "fileName", where);
			// The path is files/, the documentId, two underscores, then the file name. Example:
			// documentId abc and fileName a.pdf give files/abc__a.pdf.
			String attachment = $"{_filesFolder}{OnePassword1PuxReader.Text(file, "documentId", where)}__{name}";
			// A path ending in a slash is a directory entry and counts as missing.
			if (!_byPath.TryGetValue(attachment, out ZipArchiveEntry? data) || attachment.EndsWith('/'))
			{
				landing.Omitted.Add(new ExportOmission(OnePassword1PuxReader.Named("attachment", name), "the export holds no file for it"));
				return;
			}

			// The file is taken before the size check, so an oversized attachment is noted once
			// here and not again as a loose file.
			_taken.Add(attachment);

			// Over 5 MiB the file is not unpacked, and ExportSource.AttachmentTooLarge is the
			// reason given.
			if (data.Length > _maximumAttachmentBytes)
			{
				landing.Omitted.Add(new ExportOmission(OnePassword1PuxReader.Named("attachment", name), ExportSource.AttachmentTooLarge));
				return;
			}

			// Only the list, entry and name are queued; Contents unpacks them once the total size
			// is checked.
			_pending.Add((landing.Attachments, data, name));
		}

		/// <summary>Each earlier password with its time, as a version of the entry; one without a time is noted.</summary>
		private static List<ExportVersion> History(Landing landing, JsonElement details, String where, String notes)
		{
			List<ExportVersion> versions = [];
			// Every version shares the item's current username, first URL and notes; only the
			// password and time differ.
			String url = landing.Urls.Count > 0 ? landing.Urls[0] : String.Empty;
			foreach ((JsonElement entry, String place) in OnePassword1PuxReader.Objects(details, "passwordHistory", where))
			{
				landing.Omitted.AddRange(OnePassword1PuxReader.Unknown(entry, _historyMembers, "passwordHistory."));
				// A history entry whose value is empty or missing is skipped without a notice.
				if (OnePassword1PuxReader.Text(entry, "value", place) is String password && password.Length > 0)
				{
					if (OnePassword1PuxReader.Time(entry, "time", place) is DateTimeOffset time)
					{
						versions.Add(new ExportVersion(time, landing.Username, password, url, notes));
					}
					else
					{
						landing.Omitted.Add(new ExportOmission("an earlier password", "the export gives it no time"));
					}
				}
			}
			return versions;
		}
	}

	/// <summary>What lands on one item: its username, password and URLs, its fields, tags, TOTPs,
	/// attachments and the parts left out.</summary>
	private sealed class Landing
	{
		/// <summary>The field names already taken on the entry.</summary>
		private readonly HashSet<String> _names = new HashSet<String>(StringComparer.Ordinal);

		/// <summary>The first username that landed, or "".</summary>
		internal String Username { get; private set; } = String.Empty;

		/// <summary>The first password that landed, or "".</summary>
		internal String Password { get; private set; } = String.Empty;

		/// <summary>The item's category, its tags, and Favorite and Archived.</summary>
		internal List<String> Tags { get; } = [];

		internal List<String> Urls { get; } = [];

		internal List<ExportField> Fields { get; } = [];

		/// <summary>Each TOTP a <c>totp</c> field gave, the first to compute.</summary>
		internal List<String> Totps { get; } = [];

		internal List<ExportAttachment> Attachments { get; } = [];

		internal List<ExportOmission> Omitted { get; } = [];

		/// <summary>Lands <paramref name="value"/> under <paramref name="name"/>: a username, password or URL fills
		/// that standard slot while it is empty, anything else becomes a field. A blank value, or one repeating
		/// what its slot holds, lands nothing.</summary>
		/// <param name="protect">Whether a field that lands is protected.</param>
		internal void Put(String name, String value, Boolean protect = false)
		{
			// Standard names match ignoring case, so username, USERNAME and UserName all target
			// the username slot.
			Boolean username = Is(name, "UserName");
			Boolean password = Is(name, "Password");
			Boolean url = Is(name, "URL");
			// && binds tighter than ||, so each repeat test pairs one slot with its own value; a
			// blank value, or one repeating what its slot holds, returns at once.
			if (value.Length == 0 || (username && Username == value || password && Password == value || url && Urls.Contains(value, StringComparer.Ordinal)))
			{
				return;
			}

			// The first username the export gives wins.
			if (username && Username.Length == 0)
			{
				Username = value;
				return;
			}

			if (password && Password.Length == 0)
			{
				Password = value;
				return;
			}

			// A URL reaches the slot here only while Urls is empty; any other becomes a field.
			if (url && Urls.Count == 0)
			{
				Urls.Add(value);
				return;
			}

			// Example: a second username bob, after alice filled the slot, lands as a field named
			// username, protected only when asked.
			Fields.Add(new ExportField(Free(name), value, protect));
		}

		/// <summary>Whether a field name is a standard name, in any case.</summary>
		private static Boolean Is(String name, String standard) => String.Equals(name, standard, StringComparison.OrdinalIgnoreCase);

		/// <summary>The name itself when it is writable and free, otherwise the first free "name (n)" from 2 on;
		/// the name as it is when a numbered one is not writable.</summary>
		private String Free(String name)
		{
			// IsWritable is asked first so a name it refuses is never reserved; Add reserves the
			// name only when it is unused.
			if (FieldNameRules.IsWritable(name, out _) && _names.Add(name))
			{
				return name;
			}

			// Numbering starts at 2, so a second Notes field becomes Notes (2) and a third Notes
			// (3).
			for (Int32 number = 2; ; number++)
			{
				String numbered = $"{name} ({number})";
				if (!FieldNameRules.IsWritable(numbered, out _))
				{
					return name;
				}

				// The first free number wins.
				if (_names.Add(numbered))
				{
					return numbered;
				}
			}
		}
	}
}
