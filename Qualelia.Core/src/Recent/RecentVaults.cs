/*
 * The recently opened vaults, newest first, kept in recent.toml under the data home as one
 * [[vault]] table with a path per vault. A missing file is an empty list; Load gives an empty
 * list for an unreadable one too, while TryLoad says what is wrong with it. Save writes the whole
 * file atomically.
 */
using System.Text;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Recent;

/// <summary>One vault on the recent list.</summary>
public sealed record RecentVault(string Path);

public static class RecentVaults
{
    private const string _table = "vault";
    private const string _pathKey = "path";
    private static readonly TomlLimits _limits = TomlLimits.Policy with { StringLength = 4096, LineLength = 4200 };

    public static IReadOnlyList<RecentVault> Load(string path) =>
        TryLoad(path, out var vaults, out _) ? vaults : [];

    public static bool TryLoad(string path, out IReadOnlyList<RecentVault> vaults, out string problem)
    {
        vaults = [];
        if (!Toml.TryReadFile(path, _limits, out var document, out problem))
            return false;
        if (document is null)
            return true;
        var read = new List<RecentVault>();
        foreach (var table in document.Tables)
        {
            if (table.Name != _table || !table.TryGet(_pathKey, out var held) || held.Value.Kind != TomlValueKind.Text || held.Value.Text.Length == 0)
            {
                problem = $"line {table.Line}: each [[{_table}]] holds one path";
                return false;
            }
            read.Add(new RecentVault(held.Value.Text));
        }
        vaults = read;
        return true;
    }

    /// <summary>Writes <paramref name="vaults"/> in order over the file; <see langword="false"/> when it cannot be written.</summary>
    public static bool Save(string path, IReadOnlyList<RecentVault> vaults)
    {
        var writer = new TomlWriter(_limits).Comment(" Vaults opened lately, newest first.");
        foreach (var vault in vaults)
            writer.BlankLine().Table(_table).Text(_pathKey, vault.Path);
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

    /// <summary>How many vaults the list keeps.</summary>
    public const int Kept = 20;

    /// <summary>The list with <paramref name="vaultPath"/> at its front, once, as after opening it.</summary>
    public static IReadOnlyList<RecentVault> Opened(IReadOnlyList<RecentVault> vaults, string vaultPath)
    {
        var full = System.IO.Path.GetFullPath(vaultPath);
        return [new RecentVault(full), .. Forget(vaults, full).Take(Kept - 1)];
    }

    /// <summary>The list without every entry naming <paramref name="vaultPath"/>'s file.</summary>
    public static IReadOnlyList<RecentVault> Forget(IReadOnlyList<RecentVault> vaults, string vaultPath) =>
        vaults.Where(vault => !PathIdentity.SameFile(vault.Path, vaultPath)).ToList();
}
