/*
 * Reads one client's settings file and classifies qualelia's entry as present, absent or unknown,
 * with the path and a reason when unknown. The client's configuration supplies the path for the
 * machine and the servers key. TOML files go to CodexConfigScan and all other formats to
 * McpConfigFile.Locate. The file's bytes are wiped once scanned.
 */
using System.Buffers.Text;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

namespace Qualelia.Core.Clients;

/// <summary>How to read a client's settings — per format, not just per editor.</summary>
public static class McpClientConfig
{
	public static McpEntryReading Read(McpClient client, McpClientMachine machine)
	{
		ArgumentNullException.ThrowIfNull(client);
		ArgumentNullException.ThrowIfNull(machine);

		var unknown = "qualelia cannot tell where " + client.DisplayName
			+ " keeps its configuration";
		var location = client.Configuration;

		if (location is null) return Unknown(null, unknown);
		// A set variable that relocates the configuration makes the reading unknown rather than
		// absent, because the real file may be elsewhere.
		var moved = location.MovedOn(machine);
		if (moved is not null) return Unknown(null, moved + " is set, so " + client.DisplayName
			+ " may keep its configuration where qualelia does not look");
		var path = location.PathOn(machine);
		if (path is null) return Unknown(null, unknown);

		byte[]? file;
		try { file = McpConfigFile.ReadWhole(path); }
		catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
		{ return Unknown(path, "could not read " + path + ": " + caught.Message); }
		// A null result from ReadWhole is reported as Absent, with the path still given.
		if (file is null) return new(McpEntryPresence.Absent, path, null);
		// The finally wipes the bytes even when a scanner throws. An unknown reading gets the
		// scanner's problem text after the path, and a launch is attached only otherwise.
		try
		{
			var presence = location.Format is McpConfigFormat.Toml
				? CodexConfigScan.Scan(file, location.ServersKey, out var problem, out var launch)
				: McpConfigFile.Locate(file, location.ServersKey, out problem, out launch);
			return presence is McpEntryPresence.Unknown
				? Unknown(path, path + " " + problem)
				: new McpEntryReading(presence, path, null) { Launch = launch };
		}
		finally { CryptographicOperations.ZeroMemory(file); }
	}

	private static McpEntryReading Unknown(string? path, string reason) =>
		new(McpEntryPresence.Unknown, path, reason);
}
