/*
 * The file dialogs over Avalonia's storage provider for one window: each picker opens the
 * platform's dialog and answers with the chosen item's local path, or null when the person
 * cancelled or the item has no local path.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

/// <summary>The window's file dialogs, answering with local paths.</summary>
internal sealed class StorageVaultFilePicker(Func<TopLevel?> window) : IVaultFilePicker
{
    /// <summary>
    /// Dialogs offer the vault filter first and the any-file filter after it; "*.kdbx" matches by
    /// extension only.
    /// </summary>
    private static readonly FilePickerFileType _vaults = new("KeePass vault") { Patterns = ["*.kdbx"] };
    private static readonly FilePickerFileType _any = new("Any file") { Patterns = ["*"] };

    public Task<string?> PickVaultAsync() => OpenAsync("Open a vault", null, _vaults, _any);

    /// <summary>
    /// The save dialog offers only the vault type, so any-file is not among its choices.
    /// </summary>
    public Task<string?> PickNewVaultAsync(string suggestedName) => SaveAsync("Create a vault", suggestedName, null, _vaults);

    public Task<string?> PickKeyFileAsync() => OpenAsync("Choose a key file", null, _any);

    public Task<string?> PickBackupAsync() => OpenAsync("Restore a backup", null, _vaults, _any);

    public Task<string?> PickAttachmentAsync() => OpenAsync("Choose a file to attach", null, _any);

    public Task<string?> PickAttachmentDestinationAsync(string suggestedName) => SaveAsync("Save the attachment", suggestedName, null, _any);

    public Task<string?> PickFolderAsync() => FolderAsync("Choose a folder", null);

    /// <summary>
    /// The .env filter is built on each call, and its patterns cover a bare ".env", names ending in
    /// ".env" and names starting with ".env.".
    /// </summary>
    public Task<string?> PickDotEnvAsync(string? directory) =>
        OpenAsync("Import a .env file", directory, new FilePickerFileType(".env file") { Patterns = [".env", "*.env", ".env.*"] }, _any);

    public Task<string?> PickDotEnvFolderAsync(string? directory) => FolderAsync("Choose the folder with the .env", directory);

    public Task<string?> PickReferenceFileAsync(string suggestedName, string? folder) => SaveAsync("Save the reference file", suggestedName, folder, _any);

    /// <summary>Another app's export to import (File › Import from Another App).</summary>
    public Task<string?> PickExportAsync() => OpenAsync("Import from another app", null, _any);

    /// <summary>
    /// Null comes back without a dialog when there is no window or its provider cannot open files,
    /// as well as when the dialog is cancelled or the item has no local path.
    /// </summary>
    private async Task<string?> OpenAsync(string title, string? directory, params FilePickerFileType[] types)
    {
        if (Provider() is not { CanOpen: true } provider)
            return null;
        // The start folder is resolved before the dialog opens, because the options object needs
        // it.
        var files = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            FileTypeFilter = types,
            SuggestedStartLocation = await StartAsync(provider, directory),
        });
        // With AllowMultiple false, only the first item matters; an empty list means the dialog
        // was cancelled.
        return files.Count > 0 ? files[0].TryGetLocalPath() : null;
    }

    private async Task<string?> SaveAsync(string title, string suggestedName, string? directory, params FilePickerFileType[] types)
    {
        if (Provider() is not { CanSave: true } provider)
            return null;
        var file = await provider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = title,
            SuggestedFileName = suggestedName,
            FileTypeChoices = types,
            SuggestedStartLocation = await StartAsync(provider, directory),
        });
        // A cancelled save dialog yields a null file, which this maps to a null path.
        return file?.TryGetLocalPath();
    }

    /// <summary>
    /// Folder picking follows the same rules as OpenAsync: no provider or no folder support gives
    /// null.
    /// </summary>
    private async Task<string?> FolderAsync(string title, string? directory)
    {
        if (Provider() is not { CanPickFolder: true } provider)
            return null;
        var folders = await provider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            SuggestedStartLocation = await StartAsync(provider, directory),
        });
        return folders.Count > 0 ? folders[0].TryGetLocalPath() : null;
    }

    /// <summary>
    /// A null directory skips the lookup, and the start location is left to the platform.
    /// </summary>
    private static async Task<IStorageFolder?> StartAsync(IStorageProvider provider, string? directory) =>
        directory is null ? null : await provider.TryGetFolderFromPathAsync(directory);

    /// <summary>
    /// The window delegate is called on every use, so each dialog goes to the current top level, or
    /// to nothing if there is none.
    /// </summary>
    private IStorageProvider? Provider() => window()?.StorageProvider;
}
