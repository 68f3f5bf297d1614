/*
 * The vaults opened on this machine, newest first, kept in recent.toml under the home as one
 * [[vault]] table per file. Load gives an empty list for a missing or unreadable file; TryLoad says
 * what is wrong with one. Opened puts a file at the front without repeating it, Forget drops it,
 * and Save writes the whole list over the file.
 */
using System.Text;
using Qualelia.Core.Settings;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Recent;

/// <summary>One vault file opened on this machine.</summary>
public sealed record RecentVault(string Path);

/// <summary>The recently opened vaults, newest first.</summary>
public static class RecentVaults
{
    private const string _table = "vault";

    /// <summary>How many files the list keeps.</summary>
    public const int Kept = 20;

    private static readonly TomlLimits _limits = TomlLimits.Policy with { StringLength = 4096, LineLength = 4200, Tables = Kept + 1 };

    /// <summary>The list in <paramref name="path"/>; empty when it is missing or cannot be read.</summary>
    public static IReadOnlyList<RecentVault> Load(string path) =>
        TryLoad(path, out var vaults, out _) ? vaults : [];

    /// <summary>Reads the list; a missing file is an empty list and <see langword="true"/>.</summary>
    public static bool TryLoad(string path, out IReadOnlyList<RecentVault> vaults, out string problem)
    {
        vaults = [];
        byte[] bytes;
        try
        {
            bytes = File.ReadAllBytes(path);
        }
        catch (Exception caught) when (caught is FileNotFoundException or DirectoryNotFoundException)
        {
            problem = string.Empty;
            return true;
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
        {
            problem = caught.Message;
            return false;
        }
        problem = string.Empty;
        if (!Toml.TryDecode(bytes, _limits, out var text, out problem) || !Toml.TryParse(text, _limits, out var document, ref problem))
            return false;
        List<RecentVault> read = [];
        foreach (var table in document.Tables.Where(table => table.Name == _table))
        {
            if (!table.TryGet("path", out var held) || held.Value.Kind != TomlValueKind.Text)
            {
                problem = $"line {table.Line}: [[{_table}]] holds one path";
                return false;
            }
            read.Add(new RecentVault(held.Value.Text));
        }
        vaults = read;
        return true;
    }

    /// <summary>The list with <paramref name="vaultPath"/> at its front, once.</summary>
    public static IReadOnlyList<RecentVault> Opened(IReadOnlyList<RecentVault> vaults, string vaultPath)
    {
        var full = System.IO.Path.GetFullPath(vaultPath);
        return [new RecentVault(full), .. Forget(vaults, full).Take(Kept - 1)];
    }

    /// <summary>The list without <paramref name="vaultPath"/>.</summary>
    public static IReadOnlyList<RecentVault> Forget(IReadOnlyList<RecentVault> vaults, string vaultPath) =>
        [.. vaults.Where(vault => !ChosenVault.Same(vault.Path, vaultPath))];

    /// <summary>Writes <paramref name="vaults"/> over the file; <see langword="false"/> when it cannot be written.</summary>
    public static bool Save(string path, IReadOnlyList<RecentVault> vaults)
    {
        var writer = new TomlWriter(_limits).Comment(" Vaults opened on this computer, newest first.");
        foreach (var vault in vaults.Take(Kept))
            writer.BlankLine().Table(_table).Text("path", vault.Path);
        try
        {
            HomeFiles.Replace(path, Encoding.UTF8.GetBytes(writer.ToString()));
            return true;
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }
}
