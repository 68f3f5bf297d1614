/*
 * Scans a TOML settings file line by line, with no full TOML parser, for a [<key>.qualelia] table
 * header and reads that table's command and args. Each line goes through HeaderOf to classify
 * table headers, and lines under the qualelia table feed EntryLines, which keeps one command
 * string and one args array. Anything the line scan cannot judge makes the result Unknown with a
 * problem text instead of a guess. That covers multi-line strings, escaped header keys, or the
 * servers key used outside a header.
 */
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Qualelia.Core.Clients;

/// <summary>How Codex spells out one entry — which is not how the other clients do.</summary>
internal static class CodexConfigScan
{
	private static ReadOnlySpan<byte> ByteOrderMark => [0xEF, 0xBB, 0xBF];

	/// <summary>
	/// Bytes allowed in a bare key; TryKey ends the key at the first byte outside this set.
	/// </summary>
	private static readonly SearchValues<byte> _bareKey =
		SearchValues.Create("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789_-"u8);

	// UTF8.GetString silently turns a malformed sequence into U+FFFD and reports nothing.
	private static readonly UTF8Encoding _strict = new(false, throwOnInvalidBytes: true);

	/// <summary>Present when a table header names the one entry qualelia owns.</summary>
	internal static McpEntryPresence Scan(ReadOnlySpan<byte> text, string serversKey, out string? problem, out McpEntryLaunch? launch)
	{
		ArgumentException.ThrowIfNullOrEmpty(serversKey);

		var target = Encoding.UTF8.GetBytes(serversKey);
		// A UTF-8 byte order mark is skipped so a header on the first line still starts with '['.
		var remaining = text.StartsWith(ByteOrderMark) ? text[ByteOrderMark.Length..] : text;
		var presence = McpEntryPresence.Absent;
		var entry = new EntryLines();
		problem = null;
		launch = null;

		while (!remaining.IsEmpty)
		{
			var newline = remaining.IndexOf((byte)'\n');
			// Trimming tabs, spaces and '\r' lets CRLF files scan the same as LF ones.
			var line = (newline < 0 ? remaining : remaining[..newline]).Trim("\t\r "u8);

			remaining = newline < 0 ? [] : remaining[(newline + 1)..];

			// This runs before comment lines are skipped, so even a commented-out triple quote
			// makes the file unknown.
			if (line.IndexOf("\"\"\""u8) >= 0 || line.IndexOf("'''"u8) >= 0)
			{
				problem = "holds a multi-line string, inside which qualelia cannot tell a table from text";
				return McpEntryPresence.Unknown;
			}

			if (line.StartsWith("#"u8)) continue;

			var header = HeaderOf(line, target);
			switch (header)
			{
				// Both [<key>.qualelia] and [<key>.qualelia.env] mark Present, and the scan goes
				// on so later lines can still make it Unknown.
				case Header.Qualelia or Header.QualeliaPart: presence = McpEntryPresence.Present; break;
				case Header.Escaped:
					problem = "has a table header with an escaped name, which qualelia does not read";
					return McpEntryPresence.Unknown;
				// A bare [<key>] header, or any other line containing the servers key, e.g. an
				// inline table or a trailing comment, could define servers this scan would miss.
				case Header.None when line.IndexOf(target) >= 0:
				case Header.Servers:
					problem = "names " + serversKey + " other than in a [" + serversKey + ".<name>] table header";
					return McpEntryPresence.Unknown;
			}

			// Lines read since the last header belong to that header's table.
			if (header is not Header.None || line.StartsWith("["u8))
				entry.Enter(header is Header.Qualelia);
			else
				entry.Take(line);
		}

		// A launch is reported only with Present, and EntryLines.Launch is itself null when the
		// entry was unreadable or has no command.
		launch = presence is McpEntryPresence.Present ? entry.Launch : null;

		return presence;
	}

	private static Header HeaderOf(ReadOnlySpan<byte> line, ReadOnlySpan<byte> servers)
	{
		// Only single-bracket headers count, so [[...]] array-of-tables lines and lines not
		// starting with '[' give None.
		if (line.Length < 2 || line[0] is not (byte)'[' || line[1] is (byte)'[') return Header.None;

		var rest = line[1..];
		var isServers = false;
		var isQualelia = false;
		var length = 0;

		while (true)
		{
			rest = rest.TrimStart("\t "u8);
			if (!TryKey(ref rest, out var key, out var escaped)) return Header.None;
			if (escaped) return Header.Escaped;
			// Key 0 is compared byte for byte with the servers key and key 1 as ASCII with
			// "qualelia"; deeper keys only raise the count.
			if (length is 0) isServers = key.SequenceEqual(servers);
			else if (length is 1) isQualelia = Ascii.Equals(key, "qualelia");
			length++;

			rest = rest.TrimStart("\t "u8);
			if (!rest.StartsWith("."u8)) break;
			rest = rest[1..];
		}

		if (!rest.StartsWith("]"u8)) return Header.None;

		rest = rest[1..].TrimStart("\t "u8);
		// Any text after ']' other than a comment means the line is not read as a header.
		if (!rest.IsEmpty && !rest.StartsWith("#"u8)) return Header.None;
		if (!isServers) return Header.OtherTable;
		if (length is 1) return Header.Servers;

		// With key "s": [s.qualelia] gives length 2 and Qualelia, [s.qualelia.env] gives
		// QualeliaPart, [s.other] gives OtherServer, and [s] gives Servers.
		return !isQualelia ? Header.OtherServer
			: length is 2 ? Header.Qualelia
			: Header.QualeliaPart;
	}

	// A bare key ends at whitespace, a dot, a closing bracket or a comment.
	private static bool TryKey(ref ReadOnlySpan<byte> rest, out ReadOnlySpan<byte> key, out bool escaped)
	{
		key = default;
		escaped = false;
		if (rest.IsEmpty) return false;

		// A quoted key runs to the next matching quote; only a double-quoted key holding a
		// backslash counts as escaped, as single-quoted keys take backslashes as text.
		var quoted = rest[0] is (byte)'"' or (byte)'\'';

		if (quoted)
		{
			var closing = rest[1..].IndexOf(rest[0]);
			if (closing < 0) return false;

			key = rest[1..(closing + 1)];
			escaped = rest[0] is (byte)'"' && key.Contains((byte)'\\');
			rest = rest[(closing + 2)..];
			return true;
		}

		var stop = rest.IndexOfAnyExcept(_bareKey);
		if (stop is 0) return false;  // a byte that can never be one

		// With no stopping byte the key runs to the end of the span.
		stop = stop < 0 ? rest.Length : stop;
		key = rest[..stop];
		rest = rest[stop..];
		return true;
	}

	private static bool IsEnd(ReadOnlySpan<byte> rest)
	{
		// A value must be followed by nothing but whitespace or a comment, so command = "x" y is
		// rejected.
		var trimmed = rest.TrimStart("\t "u8);
		return trimmed.IsEmpty || trimmed.StartsWith("#"u8);
	}

	private static bool TryArray(ref ReadOnlySpan<byte> rest, [NotNullWhen(true)] out List<string>? values)
	{
		values = null;
		if (!rest.StartsWith("["u8)) return false;

		var strings = new List<string>();
		rest = rest[1..].TrimStart("\t "u8);

		// The whole array must sit on this line; "[]" and a trailing comma before ']' are
		// accepted, because the loop checks for ']' again after each comma.
		while (!rest.StartsWith("]"u8))
		{
			if (!TryString(ref rest, out var value)) return false;
			strings.Add(value);

			rest = rest.TrimStart("\t "u8);
			if (rest.StartsWith(","u8)) rest = rest[1..].TrimStart("\t "u8);
			else if (!rest.StartsWith("]"u8)) return false;  // a second value with no comma
		}

		rest = rest[1..];
		values = strings;
		return true;
	}

	private static bool TryString(ref ReadOnlySpan<byte> rest, [NotNullWhen(true)] out string? value)
	{
		value = null;

		// A literal string runs to the next single quote and has no escapes.
		if (rest.StartsWith("'"u8))
		{
			var closing = rest[1..].IndexOf((byte)'\'');
			if (closing < 0 || !TryDecode(rest[1..(closing + 1)], out value)) return false;
			rest = rest[(closing + 2)..];
			return true;
		}

		if (!rest.StartsWith("\""u8)) return false;

		var text = new StringBuilder();
		var start = 1;

		while (true)
		{
			// A basic string is decoded in pieces between escapes. For "a\tb" the loop appends
			// "a", then a tab from TryEscape, then "b" before the closing quote ends it.
			var next = rest[start..].IndexOfAny((byte)'"', (byte)'\\');
			if (next < 0 || !TryDecode(rest.Slice(start, next), out var piece)) return false;
			text.Append(piece);
			start += next;

			if (rest[start] is (byte)'"') { value = text.ToString(); rest = rest[(start + 1)..]; return true; }

			if (!TryEscape(rest[(start + 1)..], text, out var spent)) return false;
			start += 1 + spent;
		}
	}

	// The length consumed after the backslash; false when it isn't an escape TOML allows.
	private static bool TryEscape(ReadOnlySpan<byte> escape, StringBuilder text, out int length)
	{
		length = 1;
		if (escape.IsEmpty) return false;
		if (Escaped(escape[0]) is { } ch) { text.Append(ch); return true; }

		var digits = escape[0] is (byte)'u' ? 4 : escape[0] is (byte)'U' ? 8 : 0;
		length += digits;

		if (digits is 0 || escape.Length < length
			|| !uint.TryParse(Encoding.ASCII.GetString(escape[1..length]), System.Globalization.NumberStyles.AllowHexSpecifier,
				System.Globalization.CultureInfo.InvariantCulture, out var code)
			|| !Rune.TryCreate(code, out var rune)) return false;

		text.Append(rune);
		return true;
	}

	private static char? Escaped(byte letter) => letter switch
	{
		(byte)'b' => '\b', (byte)'t' => '\t', (byte)'n' => '\n',
		(byte)'f' => '\f', (byte)'r' => '\r', (byte)'"' => '"', (byte)'\\' => '\\',
		_ => null,
	};

	// TOML allows no bare control byte in a string but a tab, and .NET would decode one without complaint.
	private static bool TryDecode(ReadOnlySpan<byte> bytes, [NotNullWhen(true)] out string? text)
	{
		text = null;
		// Bytes below 0x20 other than tab, and 0x7F, fail the string.
		foreach (var b in bytes) if (b < 0x20 ? b is not 0x09 : b is 0x7F) return false;
		try { text = _strict.GetString(bytes); return true; }
		catch (DecoderFallbackException) { return false; }
	}

	/// <summary>
	/// Gathers the qualelia table's command and args across lines; Enter runs at every header or
	/// '[' line and Take at every other line.
	/// </summary>
	private sealed class EntryLines
	{
		private string? _command;
		private List<string>? _arguments;
		private bool _unreadable;
		private bool _entered;
		private bool _inside;

		internal McpEntryLaunch? Launch => _unreadable || _command is not { Length: > 0 } command ? null
			: new McpEntryLaunch(command, _arguments ?? []);

		internal void Enter(bool qualelia)
		{
			// A second [<key>.qualelia] header marks the launch unreadable. Lines under subtables
			// such as [<key>.qualelia.env] are not read, because Enter(false) clears _inside.
			_unreadable |= qualelia && _entered;
			_entered |= qualelia;
			_inside = qualelia;
		}

		// Only the entry's own command and args assignments are read.
		internal void Take(ReadOnlySpan<byte> line)
		{
			var rest = line;
			// Lines outside the qualelia table, or not starting with a key, are ignored.
			if (!_inside || !TryKey(ref rest, out var name, out var escaped)) return;

			var isCommand = name.SequenceEqual("command"u8);
			// An escaped key is kept, since it might spell command or args, and is then marked
			// unreadable.
			if (!escaped && !isCommand && !name.SequenceEqual("args"u8)) return;

			rest = rest.TrimStart("\t "u8);
			if (escaped || !rest.StartsWith("="u8)) { _unreadable = true; return; }

			rest = rest[1..].TrimStart("\t "u8);
			// A repeated assignment, a malformed value or trailing text sets the unreadable flag,
			// and nothing ever clears it.
			if (isCommand) _unreadable |= _command is not null || !TryString(ref rest, out _command) || !IsEnd(rest);
			else _unreadable |= _arguments is not null || !TryArray(ref rest, out _arguments) || !IsEnd(rest);
		}
	}

	private enum Header { None, Escaped, OtherTable, Servers, Qualelia, QualeliaPart, OtherServer }
}
