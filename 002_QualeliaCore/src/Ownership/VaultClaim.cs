/*
 * One program's claim to hold a vault: a small file in the qualelia home, named after the vault's
 * identity, kept open and locked for as long as the claim lives. It records the kind of program
 * and its process id, so another program can say who holds the vault.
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
            held = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
        }
        catch (IOException exception)
        {
            throw new VaultException($"'{vaultPath}' is held by another qualelia program.", exception);
        }
        held.SetLength(0);
        var text = string.Create(CultureInfo.InvariantCulture, $"{kind}\n{Environment.ProcessId}\n");
        held.Write(System.Text.Encoding.UTF8.GetBytes(text));
        held.Flush(true);
        return new VaultClaim(Path.GetFullPath(vaultPath), kind, held);
    }

    /// <summary>Who holds <paramref name="vaultPath"/>, or null when nobody does.</summary>
    public static VaultHolder? HolderOf(string home, string vaultPath)
    {
        var path = ClaimPath(home, vaultPath);
        try
        {
            // A claim nobody holds opens for writing; a held one refuses, and is then read.
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read)) return null;
        }
        catch (FileNotFoundException) { return null; }
        catch (DirectoryNotFoundException) { return null; }
        catch (IOException) { }
        try
        {
            using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            var lines = reader.ReadToEnd().Split('\n');
            return lines.Length >= 2 && Enum.TryParse(lines[0], out OwnerKind kind)
                   && int.TryParse(lines[1], NumberStyles.None, CultureInfo.InvariantCulture, out var pid)
                ? new VaultHolder(kind, pid)
                : null;
        }
        catch (IOException) { return null; }
        catch (UnauthorizedAccessException) { return null; }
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
