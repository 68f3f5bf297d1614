/*
 * Records what a backup contains, counted as entries, groups and env projects (null where the
 * vault's key does not open it), along with the facts of the vault file state it replaces. Only
 * this library can construct it, and Digest and SaveCount stay internal.
 */
namespace Qualelia.Core;

/// <summary>
///     What a vault backup holds and which file state it replaces.
/// </summary>
public sealed class VaultBackupSummary
{
    internal VaultBackupSummary(string vaultPath, VaultBackup backup, int? entries, int? groups, int? envProjects,
        VaultFileFacts replaces, byte[] digest)
    {
        VaultPath = vaultPath;
        Backup = backup;
        Entries = entries;
        Groups = groups;
        EnvProjects = envProjects;
        Replaces = replaces;
        // The digest array is stored as passed in, not copied.
        Digest = digest;
    }

    public string VaultPath { get; }

    public VaultBackup Backup { get; }

    public int? Entries { get; }

    public int? Groups { get; }

    public int? EnvProjects { get; }

    public VaultFileFacts Replaces { get; }

    internal byte[] Digest { get; }

    internal long? SaveCount { get; init; }
}
