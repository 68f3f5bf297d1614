/*
 * One program's claim to hold a vault: a lock file in the qualelia home, named after the vault's
 * identity, kept open and locked for as long as the claim lives, and beside it a note of the kind
 * of program and its process id, so another program can say who holds the vault.
 */
using System.Globalization;

namespace Qualelia.Core.Ownership;

/// <summary>Who holds a vault: the kind of program and its process.</summary>
public sealed record VaultHolder(OwnerKind Kind, int ProcessId);

/// <summary>This process's hold on one vault, released on Dispose.</summary>
public sealed class VaultClaim : IDisposable
{
    private readonly FileStream _lock;

    private VaultClaim(string vaultPath, OwnerKind kind, FileStream held)
    {
        VaultPath = vaultPath;
        Kind = kind;
        _lock = held;
    }

    /// <summary>The claimed vault's full path.</summary>
    public string VaultPath { get; }

    public OwnerKind Kind { get; }

    /// <summary>Claims <paramref name="vaultPath"/> for this process; a vault another process holds is refused.</summary>
    public static VaultClaim Take(string home, string vaultPath, OwnerKind kind)
    {
        var path = ClaimPath(home, vaultPath);
        VaultFiles.CreateDirectory(Path.GetDirectoryName(path)!, true);
        FileStream held;
        try
        {
            held = new FileStream(path + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException exception)
        {
            throw new VaultException($"'{vaultPath}' is held by another qualelia program.", exception);
        }
        File.WriteAllText(path, string.Create(CultureInfo.InvariantCulture, $"{kind}\n{Environment.ProcessId}\n"));
        return new VaultClaim(Path.GetFullPath(vaultPath), kind, held);
    }

    /// <summary>Who holds <paramref name="vaultPath"/>, or null when nobody does.</summary>
    public static VaultHolder? HolderOf(string home, string vaultPath)
    {
        var path = ClaimPath(home, vaultPath);
        try
        {
            // A lock nobody holds opens; a held one refuses, and the note beside it is read.
            using (new FileStream(path + ".lock", FileMode.Open, FileAccess.ReadWrite, FileShare.None)) return null;
        }
        catch (FileNotFoundException) { return null; }
        catch (DirectoryNotFoundException) { return null; }
        catch (IOException) { }
        try
        {
            var lines = File.ReadAllText(path).Split('\n');
            return lines.Length >= 2 && Enum.TryParse(lines[0], out OwnerKind kind)
                   && int.TryParse(lines[1], NumberStyles.None, CultureInfo.InvariantCulture, out var pid)
                ? new VaultHolder(kind, pid)
                : null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>Throws unless this claim is for <paramref name="path"/>.</summary>
    public void CheckHolds(string path, string paramName)
    {
        if (!string.Equals(Path.GetFullPath(path), VaultPath, OperatingSystem.IsLinux() ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException($"The claim is for '{VaultPath}', not '{path}'.", paramName);
    }

    public void Dispose() => _lock.Dispose();

    private static string ClaimPath(string home, string vaultPath) =>
        Path.Combine(home, "claims", VaultIdentity.Of(home, vaultPath).Key + ".claim");
}
