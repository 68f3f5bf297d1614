/*
 * Reads and edits a client's JSON configuration file: Locate classifies qualelia's entry under the
 * servers key and reads its command line; Apply sets or removes that entry, leaving every other
 * member as parsed, keeping the original at the edit's backup path first, and writing the new file
 * in one step with the old file's mode. Comments and trailing commas are read (VS Code's files
 * carry them) but not written back, which is why a first edit keeps a backup.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Clients;

/// <summary>A client's JSON configuration file, as qualelia reads and edits it.</summary>
public static class McpConfigFile
{
    private static readonly JsonDocumentOptions _reading = new() { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
    private static readonly JsonSerializerOptions _writing = new() { WriteIndented = true };

    /// <summary>The file's bytes, or null when there is no file.</summary>
    public static byte[]? ReadWhole(string path)
    {
        try { return File.ReadAllBytes(path); }
        catch (Exception caught) when (caught is FileNotFoundException or DirectoryNotFoundException) { return null; }
    }

    /// <summary>Where the first edit keeps the original file.</summary>
    public static string BackupPath(string path) => path + ".before-qualelia";

    /// <summary>An entry on one line, as a step shows it.</summary>
    public static string OneLine(JsonObject entry) => entry.ToJsonString();

    /// <summary>Whether the file holds qualelia's entry under <paramref name="serversKey"/>, and what it starts.</summary>
    public static McpEntryPresence Locate(byte[] file, string serversKey, out string? problem, out McpEntryLaunch? launch)
    {
        launch = null;
        if (!TryParse(file, serversKey, out var root, out problem))
            return McpEntryPresence.Unknown;
        if (root?[serversKey]?[McpClientCatalog.ServerName] is not { } entry)
            return McpEntryPresence.Absent;

        if (entry is JsonObject { } named && named["command"] is JsonValue command && command.TryGetValue(out string? program)
            && (named["args"] is null || named["args"] is JsonArray))
        {
            var arguments = (named["args"] as JsonArray ?? []).Select(argument =>
                argument is JsonValue value && value.TryGetValue(out string? text) ? text : null).ToList();
            if (arguments.All(argument => argument is not null))
                launch = new(program, arguments!);
        }
        return McpEntryPresence.Present;
    }

    /// <summary>Sets or removes qualelia's entry; Unchanged when the file already says so.</summary>
    public static McpConfigOutcome Apply(McpConfigEdit edit)
    {
        ArgumentNullException.ThrowIfNull(edit);
        try
        {
            var file = ReadWhole(edit.Path);
            if (!TryParse(file ?? [], edit.ServersKey, out var root, out var problem))
                return new(McpConfigOutcomeKind.Refused, null, edit.Path + " " + problem);
            root ??= [];
            var servers = root[edit.ServersKey] as JsonObject;

            if (edit.Entry is null)
            {
                if (servers?.Remove(McpClientCatalog.ServerName) is not true)
                    return new(McpConfigOutcomeKind.Unchanged, null, null);
            }
            else
            {
                if (JsonNode.DeepEquals(servers?[McpClientCatalog.ServerName], edit.Entry))
                    return new(McpConfigOutcomeKind.Unchanged, null, null);
                if (servers is null)
                    root[edit.ServersKey] = servers = [];
                servers[McpClientCatalog.ServerName] = edit.Entry.DeepClone();
            }

            // The original is copied aside before anything replaces it, and never over an earlier copy.
            string? backup = null;
            if (file is not null && edit.Backup is { } copy && !File.Exists(copy))
            {
                File.Copy(edit.Path, copy);
                backup = copy;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(edit.Path))!);
            var mode = file is not null && !OperatingSystem.IsWindows()
                ? File.GetUnixFileMode(edit.Path)
                : UnixFileMode.UserRead | UnixFileMode.UserWrite;
            AtomicFile.Write(edit.Path, JsonSerializer.SerializeToUtf8Bytes(root, _writing), mode);
            return new(McpConfigOutcomeKind.Written, backup, null);
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
        {
            return new(McpConfigOutcomeKind.Refused, null, "could not write " + edit.Path + ": " + caught.Message);
        }
    }

    /// <summary>The file's root object, null for an empty file; false with what stands in the way.</summary>
    private static bool TryParse(byte[] file, string serversKey, out JsonObject? root, out string? problem)
    {
        root = null;
        problem = null;
        if (file.All(static b => b is (byte)' ' or (byte)'\t' or (byte)'\r' or (byte)'\n'))
            return true;
        try
        {
            root = JsonNode.Parse(file, documentOptions: _reading) as JsonObject;
        }
        catch (JsonException caught)
        {
            problem = "is not JSON qualelia can read (line " + (caught.LineNumber + 1) + ")";
            return false;
        }
        problem = root is null ? "does not hold a JSON object"
            : root[serversKey] is { } servers && servers is not JsonObject ? "holds " + serversKey + " that is not an object"
            : null;
        return problem is null;
    }
}
