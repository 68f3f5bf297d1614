/*
 * The file dialogs the view models ask for, as paths: vaults to open or create, key files,
 * backups, attachments, folders and .env files. Each call gives null when the person cancels.
 */
namespace Qualelia.App.ViewModels;

/// <summary>Asks the person to choose a file or folder; null when they cancel.</summary>
internal interface IVaultFilePicker
{
    /// <summary>A vault file to open.</summary>
    Task<string?> PickVaultAsync();

    /// <summary>Where a new vault is saved.</summary>
    Task<string?> PickNewVaultAsync(string suggestedName);

    /// <summary>A key file that unlocks the vault with its password.</summary>
    Task<string?> PickKeyFileAsync();

    /// <summary>A backup copy of a vault to restore.</summary>
    Task<string?> PickBackupAsync();

    Task<string?> PickAttachmentAsync();

    Task<string?> PickAttachmentDestinationAsync(string suggestedName);

    Task<string?> PickFolderAsync();

    Task<string?> PickDotEnvAsync(string? directory);

    Task<string?> PickDotEnvFolderAsync(string? directory);

    Task<string?> PickReferenceFileAsync(string suggestedName, string? folder);
}
