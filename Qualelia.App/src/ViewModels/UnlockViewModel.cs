/*
 * The start screen: the recent vaults down the side, and a form that unlocks the chosen one, creates
 * a new one or restores one from a backup. Passwords are never held as strings: each field keeps its
 * characters in a Typed buffer that the masked inputs type into, and the buffer is wiped once it has
 * been used. Opening, creating and restoring run off the UI thread through the session, which raises
 * Opened on success; every refusal comes back here as Error. A vault that opened is put at the front
 * of the recent list. Quick unlock (Touch ID, Windows Hello) is offered only where the machine gives
 * one and this vault has a quick copy; elsewhere it is simply not there.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.Core;
using Qualelia.Core.Audit;
using Qualelia.Core.Recent;

namespace Qualelia.App.ViewModels;

/// <summary>One vault in the recent list.</summary>
internal sealed class RecentVaultItem(string path)
{
    internal string Path { get; } = path;

    internal string DisplayName { get; } = EntryNameSanitizer.Sanitize(System.IO.Path.GetFileNameWithoutExtension(path), EntryNameSanitizer.MaximumLength).Text;

    /// <summary>Whether the file is still where it was opened from.</summary>
    internal bool Exists { get; } = File.Exists(path);

    public override string ToString() => DisplayName;
}

/// <summary>A database KeePassXC last opened on this computer, offered on the welcome screen.</summary>
internal sealed class KeePassXcDatabaseItem(string path)
{
    internal string Path { get; } = path;

    internal string Name { get; } = EntryNameSanitizer.Sanitize(System.IO.Path.GetFileName(path), EntryNameSanitizer.MaximumLength).Text;

    /// <summary>Public, because the list reads it through a reflection binding.</summary>
    public string AutomationId => "KeePassXc" + Name;

    public override string ToString() => Name;
}

/// <summary>The unlock screen's model: choose, unlock, create or restore a vault.</summary>
internal sealed partial class UnlockViewModel : ObservableObject, IDisposable
{
    private readonly AppVaultSession _session;
    private readonly IVaultFilePicker? _picker;
    private readonly QuickUnlockCopies? _quick;
    private readonly Func<Task<string?>> _clipboard;
    private readonly Typed _password = new(), _new = new(), _confirm = new();
    /// <summary>Set once the person asks to type the password instead of using quick unlock.</summary>
    private bool _usePassword;

    internal UnlockViewModel(AppVaultSession session, IVaultFilePicker? picker = null, QuickUnlockCopies? quick = null,
        Func<Task<string?>>? clipboard = null)
    {
        ArgumentNullException.ThrowIfNull(session);
        _session = session;
        _picker = picker;
        _quick = quick;
        _clipboard = clipboard ?? (() => Task.FromResult<string?>(null));
        KeePassXcDatabases = [.. KeePassXcRecent.LastOpened().Select(path => new KeePassXcDatabaseItem(path))];
        LoadRecent();
        // The vault last open here comes first; else the newest recent one still on disk.
        var first = session.VaultPath ?? RecentVaults.FirstOrDefault(item => item.Exists)?.Path;
        if (first is not null)
            Offer(first);
    }

    /// <summary>Raised when a vault or key file is chosen, so the form can take the keyboard.</summary>
    internal event EventHandler? FileChosen;

    internal ObservableCollection<RecentVaultItem> RecentVaults { get; } = [];

    internal bool HasRecentVaults => RecentVaults.Count > 0;

    internal string RecentHeading => Strings.RecentVaults;

    internal IReadOnlyList<KeePassXcDatabaseItem> KeePassXcDatabases { get; }

    internal bool HasKeePassXcDatabases => KeePassXcDatabases.Count > 0;

    /// <summary>The vault the form unlocks.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(VaultTitle), nameof(ShowWelcome), nameof(ShowsPasswordForm), nameof(OffersQuickUnlock), nameof(ShowsQuickUnlockAlone), nameof(ShowsPasswordField))]
    [NotifyCanExecuteChangedFor(nameof(UnlockCommand))]
    internal partial string? SelectedPath { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowMissingActions), nameof(ShowWelcome), nameof(ShowsPasswordForm), nameof(ShowsPasswordField))]
    internal partial RecentVaultItem? SelectedRecentVault { get; set; }

    [ObservableProperty]
    internal partial KeePassXcDatabaseItem? SelectedKeePassXcDatabase { get; set; }

    /// <summary>The key file that unlocks the vault together with the password, if any.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasKeyFile), nameof(KeyFileName))]
    internal partial string? KeyFilePath { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    internal partial string? Error { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowWelcome), nameof(ShowsPasswordForm), nameof(ShowsPasswordField))]
    [NotifyCanExecuteChangedFor(nameof(CreateCommand))]
    internal partial bool IsCreating { get; private set; }

    /// <summary>Where the vault being created will be saved.</summary>
    [ObservableProperty]
    internal partial string? NewPath { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsRestoring), nameof(ShowWelcome), nameof(ShowsPasswordForm), nameof(ShowsPasswordField))]
    internal partial RestoreViewModel? Restore { get; private set; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(UnlockCommand), nameof(CreateCommand), nameof(ResumeCommand))]
    internal partial bool IsBusy { get; private set; }

    internal bool IsRestoring => Restore is not null;

    internal bool HasError => Error is not null;

    internal bool HasKeyFile => KeyFilePath is not null;

    internal string? KeyFileName => KeyFilePath is null ? null : Path.GetFileName(KeyFilePath);

    internal string VaultTitle => SelectedPath is null ? Strings.LockedVault : EntryNameSanitizer.Sanitize(Path.GetFileNameWithoutExtension(SelectedPath), EntryNameSanitizer.MaximumLength).Text;

    internal bool ShowMissingActions => SelectedRecentVault is { Exists: false };

    /// <summary>Nothing chosen (or the chosen file is gone) and no form asked for: the welcome panel.</summary>
    internal bool ShowWelcome => !IsCreating && !IsRestoring && (SelectedPath is null || ShowMissingActions);

    internal bool ShowsPasswordForm => !ShowWelcome && !IsCreating && !IsRestoring;

    /// <summary>The password field shows unless quick unlock stands alone.</summary>
    internal bool ShowsPasswordField => ShowsPasswordForm && !ShowsQuickUnlockAlone;

    internal int MaskedLength => _password.Length;

    internal int NewMaskedLength => _new.Length;

    internal int ConfirmMaskedLength => _confirm.Length;

    /// <summary>Whether this machine can open the chosen vault from its quick copy.</summary>
    internal bool OffersQuickUnlock =>
        _quick is not null && SelectedPath is { } path && _quick.Has(VaultIdentity.Of(_session.Home, path));

    internal bool ShowsQuickUnlockAlone => OffersQuickUnlock && !_usePassword;

    internal string? QuickUnlockLabel => _quick is null ? null
        : _quick.Name == MachineQuickUnlock.TouchIdName ? Strings.UnlockWithTouchId : Strings.UnlockWithWindowsHello;

    /// <summary>What a dropped file's cue says: it becomes the key file.</summary>
    internal static string DropCaption(string path) => $"Use {Path.GetFileName(path)} as the key file";

    /// <summary>Whether a dropped file would be taken: a key file for the vault on the form.</summary>
    internal bool TakesDrop(string path) => ShowsPasswordForm && File.Exists(path) && !VaultFile(path);

    /// <summary>Whether <paramref name="path"/> names a vault file rather than a key file.</summary>
    internal static bool VaultFile(string path) => string.Equals(Path.GetExtension(path), ".kdbx", StringComparison.OrdinalIgnoreCase);

    /// <summary>Takes a dropped file as the key file; false when it is not taken.</summary>
    internal bool TakeDrop(string path)
    {
        if (!TakesDrop(path))
            return false;
        KeyFilePath = path;
        return true;
    }

    /// <summary>Puts <paramref name="path"/> on the form to unlock, leaving any create or restore.</summary>
    internal void Offer(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        var full = Path.GetFullPath(path);
        Restore = null;
        IsCreating = false;
        Error = null;
        _password.Clear();
        OnPropertyChanged(nameof(MaskedLength));
        if (!string.Equals(SelectedPath, full, StringComparison.Ordinal))
            KeyFilePath = null;
        _usePassword = false;
        SelectedPath = full;
        SelectedRecentVault = RecentVaults.FirstOrDefault(item => string.Equals(item.Path, full, StringComparison.Ordinal));
        FileChosen?.Invoke(this, EventArgs.Empty);
    }

    partial void OnSelectedRecentVaultChanged(RecentVaultItem? value)
    {
        if (value is not null && !string.Equals(value.Path, SelectedPath, StringComparison.Ordinal))
            Offer(value.Path);
    }

    partial void OnSelectedKeePassXcDatabaseChanged(KeePassXcDatabaseItem? value)
    {
        if (value is not null)
            Offer(value.Path);
    }

    internal void Type(char c) => Typing(_password, nameof(MaskedLength), typed => typed.Type(c));

    internal void Backspace() => Typing(_password, nameof(MaskedLength), typed => typed.Backspace());

    internal void ClearPassword() => Typing(_password, nameof(MaskedLength), typed => typed.Clear());

    internal Task PasteAsync() => PastingAsync(_password, nameof(MaskedLength));

    internal void TypeNew(char c) => Typing(_new, nameof(NewMaskedLength), typed => typed.Type(c));

    internal void BackspaceNew() => Typing(_new, nameof(NewMaskedLength), typed => typed.Backspace());

    internal void ClearNew() => Typing(_new, nameof(NewMaskedLength), typed => typed.Clear());

    internal Task PasteNewAsync() => PastingAsync(_new, nameof(NewMaskedLength));

    internal void TypeConfirm(char c) => Typing(_confirm, nameof(ConfirmMaskedLength), typed => typed.Type(c));

    internal void BackspaceConfirm() => Typing(_confirm, nameof(ConfirmMaskedLength), typed => typed.Backspace());

    internal void ClearConfirm() => Typing(_confirm, nameof(ConfirmMaskedLength), typed => typed.Clear());

    internal Task PasteConfirmAsync() => PastingAsync(_confirm, nameof(ConfirmMaskedLength));

    private void Typing(Typed typed, string length, Action<Typed> change)
    {
        change(typed);
        OnPropertyChanged(length);
    }

    private async Task PastingAsync(Typed typed, string length)
    {
        if (await _clipboard() is not { Length: > 0 } text)
            return;
        foreach (var c in text.TrimEnd('\r', '\n'))
            typed.Type(c);
        OnPropertyChanged(length);
    }

    /// <summary>Asks for a vault file and puts it on the form.</summary>
    [RelayCommand]
    private async Task Browse()
    {
        if (_picker is not null && await _picker.PickVaultAsync() is { } path)
            Offer(path);
    }

    [RelayCommand]
    private Task OpenVault() => Browse();

    /// <summary>Asks where the new vault goes, then shows the new-password form.</summary>
    [RelayCommand]
    private async Task StartCreate()
    {
        if (_picker is not null && await _picker.PickNewVaultAsync("Passwords.kdbx") is { } path)
            StartCreate(path);
    }

    [RelayCommand]
    private Task CreateVault() => StartCreate();

    /// <summary>Shows the new-password form for a vault to be created at <paramref name="path"/>.</summary>
    internal void StartCreate(string path)
    {
        Restore = null;
        Error = null;
        _new.Clear();
        _confirm.Clear();
        OnPropertyChanged(nameof(NewMaskedLength));
        OnPropertyChanged(nameof(ConfirmMaskedLength));
        NewPath = Path.GetFullPath(path);
        IsCreating = true;
    }

    /// <summary>Asks for the backup to restore, then shows its password form.</summary>
    [RelayCommand]
    private async Task StartRestore()
    {
        if (_picker is not null && await _picker.PickBackupAsync() is { } path)
            StartRestore(path);
    }

    /// <summary>Shows the backup password form for the backup at <paramref name="backup"/>.</summary>
    internal void StartRestore(string backup)
    {
        IsCreating = false;
        Error = null;
        Restore?.Dispose();
        Restore = new RestoreViewModel(this, Path.GetFullPath(backup), RestoreViewModel.TargetOf(backup, SelectedPath));
    }

    /// <summary>Back from creating or restoring to the vault on the form.</summary>
    [RelayCommand]
    private void Cancel()
    {
        Restore?.Dispose();
        Restore = null;
        IsCreating = false;
        _new.Clear();
        _confirm.Clear();
        Error = null;
    }

    [RelayCommand]
    private async Task ChooseKeyFile()
    {
        if (_picker is not null && await _picker.PickKeyFileAsync() is { } path)
        {
            KeyFilePath = path;
            FileChosen?.Invoke(this, EventArgs.Empty);
        }
    }

    [RelayCommand]
    private void ClearKeyFile() => KeyFilePath = null;

    /// <summary>Quick unlock stands aside for the password field.</summary>
    [RelayCommand]
    private void UsePassword()
    {
        _usePassword = true;
        OnPropertyChanged(nameof(ShowsQuickUnlockAlone));
        OnPropertyChanged(nameof(ShowsPasswordField));
    }

    private bool CanUnlock() => !IsBusy && SelectedPath is not null;

    /// <summary>Opens the chosen vault with the typed password and any key file.</summary>
    [RelayCommand(CanExecute = nameof(CanUnlock))]
    private async Task Unlock()
    {
        if (SelectedPath is not { } path)
            return;
        VaultKeyParts parts;
        try
        {
            parts = new VaultKeyParts(_password.Length > 0 ? _password.Utf8() : null,
                KeyFilePath is { } keyfile ? await File.ReadAllBytesAsync(keyfile) : null, KeyFilePath, null);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            Error = $"The key file can't be read: {exception.Message}";
            return;
        }
        catch (ArgumentException)
        {
            Error = "Type the vault's password, or choose its key file.";
            return;
        }
        using (parts)
        {
            var generation = _quick is null ? 0 : _quick.Generation(VaultIdentity.Of(_session.Home, path));
            if (await Busy(() => _session.Open(path, parts, out var problem) == UnlockOutcome.Opened ? null : problem) is { } refused)
            {
                Error = refused;
                return;
            }
            // A quick copy is kept where the machine gives one; elsewhere there is none to keep.
            if (_quick is not null && _session.Identity is { } identity)
                _quick.Keep(identity, parts, generation);
        }
        Opened(path);
    }

    /// <summary>Opens the chosen vault from its quick copy.</summary>
    [RelayCommand(CanExecute = nameof(CanUnlock))]
    private async Task Resume()
    {
        if (_quick is null || SelectedPath is not { } path)
            return;
        var outcome = await Task.Run(() => (_quick.Open(VaultIdentity.Of(_session.Home, path), out var parts), parts));
        if (outcome.Item1 != QuickUnlockOutcome.Done)
        {
            Error = outcome.Item1 == QuickUnlockOutcome.Cancelled ? null : $"{_quick.Name} didn't unlock this vault. Type its password.";
            UsePassword();
            return;
        }
        using var parts = outcome.parts;
        if (await Busy(() => _session.Open(path, parts, out var problem) == UnlockOutcome.Opened ? null : problem) is { } refused)
        {
            Error = refused;
            return;
        }
        Opened(path);
    }

    /// <summary>Quick unlock at once, where it is on offer; nothing happens where it is not.</summary>
    internal void AskQuickUnlockAtOnce()
    {
        if (OffersQuickUnlock)
            Commands.Press(ResumeCommand);
    }

    private bool CanCreate() => !IsBusy && IsCreating;

    /// <summary>Creates the vault with the new password, refusing an empty or unconfirmed one.</summary>
    [RelayCommand(CanExecute = nameof(CanCreate))]
    private async Task Create()
    {
        if (NewPath is not { } path)
            return;
        if (_new.Length == 0)
        {
            Error = "Type a password for the new vault.";
            return;
        }
        if (!_new.Same(_confirm))
        {
            Error = "The two passwords don't match. Type the same password twice.";
            return;
        }
        var keyfile = KeyFilePath;
        var refused = await Busy(() =>
        {
            var outcome = _session.Create(path, _new.Chars, _confirm.Chars, keyfile, out var failure);
            return outcome switch
            {
                VaultCreationOutcome.Created => null,
                VaultCreationOutcome.EmptyPassword => "Type a password for the new vault.",
                VaultCreationOutcome.PasswordsDoNotMatch => "The two passwords don't match. Type the same password twice.",
                VaultCreationOutcome.PathAlreadyExists => $"{Path.GetFileName(path)} already exists. Choose another name.",
                VaultCreationOutcome.KeyfileUnusable or VaultCreationOutcome.KeyfileIsThisVault => "That key file can't be used. Choose another.",
                VaultCreationOutcome.KeyfileIsFragile => "That key file could change and lock you out. Choose another.",
                VaultCreationOutcome.HardwareKeyNotFound => "The hardware key isn't connected.",
                _ => failure.Length > 0 ? failure : "The vault was not created.",
            };
        });
        if (refused is not null)
        {
            Error = refused;
            return;
        }
        Opened(path);
    }

    /// <summary>Restores the checked backup over its vault and opens it.</summary>
    internal async Task<bool> RestoreAsync(RestoreViewModel restore)
    {
        using var parts = new VaultKeyParts(restore.Password.Utf8(), null, null, null);
        var refused = await Busy(() =>
        {
            try
            {
                _session.Restore(restore.BackupPath, restore.TargetPath, parts);
                return null;
            }
            catch (InvalidMasterPasswordException)
            {
                return "That password doesn't open this backup.";
            }
            catch (VaultException exception)
            {
                return exception.Message;
            }
        });
        if (refused is not null)
        {
            Error = refused;
            return false;
        }
        Opened(restore.TargetPath);
        return true;
    }

    /// <summary>Shows <paramref name="problem"/>, or clears what was shown.</summary>
    internal void Refuse(string? problem) => Error = problem;

    /// <summary>Runs <paramref name="work"/> off the UI thread; its answer is the refusal, null when it worked.</summary>
    internal async Task<string?> Busy(Func<string?> work)
    {
        IsBusy = true;
        Error = null;
        try
        {
            return await Task.Run(work);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>After an open: the form is wiped and the vault goes to the front of the recent list.</summary>
    private void Opened(string path)
    {
        _password.Clear();
        _new.Clear();
        _confirm.Clear();
        OnPropertyChanged(nameof(MaskedLength));
        Restore?.Dispose();
        Restore = null;
        IsCreating = false;
        var recent = QualeliaHome.RecentPath(_session.Home);
        Core.Recent.RecentVaults.Save(recent, Core.Recent.RecentVaults.Opened(Core.Recent.RecentVaults.Load(recent), path));
        LoadRecent();
        SelectedPath = Path.GetFullPath(path);
        SelectedRecentVault = RecentVaults.FirstOrDefault(item => item.Path == SelectedPath);
    }

    /// <summary>Asks where the missing vault went, and puts it in the list where the old one was.</summary>
    [RelayCommand]
    private async Task LocateMissing()
    {
        if (SelectedRecentVault is not { Exists: false } missing || _picker is null || await _picker.PickVaultAsync() is not { } found)
            return;
        Qualelia.Core.Settings.RememberedVaults.Relocate(_session.Home, missing.Path, found);
        LoadRecent();
        Offer(found);
    }

    /// <summary>Drops the missing vault from the list.</summary>
    [RelayCommand]
    private void ForgetMissing()
    {
        if (SelectedRecentVault is not { Exists: false } missing)
            return;
        Qualelia.Core.Settings.RememberedVaults.Forget(_session.Home, missing.Path);
        SelectedPath = null;
        LoadRecent();
    }

    /// <summary>Forgets every recent vault; the vaults themselves stay where they are.</summary>
    internal void ForgetAll()
    {
        Core.Recent.RecentVaults.Save(QualeliaHome.RecentPath(_session.Home), []);
        LoadRecent();
    }

    private void LoadRecent()
    {
        RecentVaults.Clear();
        foreach (var vault in Core.Recent.RecentVaults.Load(QualeliaHome.RecentPath(_session.Home)))
            RecentVaults.Add(new RecentVaultItem(vault.Path));
        OnPropertyChanged(nameof(HasRecentVaults));
    }

    public void Dispose()
    {
        _password.Clear();
        _new.Clear();
        _confirm.Clear();
        Restore?.Dispose();
    }

    /// <summary>A secret typed one character at a time, wiped when cleared.</summary>
    internal sealed class Typed
    {
        private char[] _chars = new char[64];

        internal int Length { get; private set; }

        internal ReadOnlySpan<char> Chars => _chars.AsSpan(0, Length);

        internal void Type(char c)
        {
            if (Length == _chars.Length)
            {
                var grown = new char[_chars.Length * 2];
                _chars.CopyTo(grown, 0);
                Array.Clear(_chars);
                _chars = grown;
            }
            _chars[Length++] = c;
        }

        internal void Backspace()
        {
            if (Length > 0)
                _chars[--Length] = '\0';
        }

        internal void Clear()
        {
            Array.Clear(_chars);
            Length = 0;
        }

        internal bool Same(Typed other) => Chars.SequenceEqual(other.Chars);

        internal byte[] Utf8() => Encoding.UTF8.GetBytes(_chars, 0, Length);
    }
}

/// <summary>Restoring one backup: its password, a check that it opens, then the restore itself.</summary>
internal sealed partial class RestoreViewModel : ObservableObject, IDisposable
{
    private readonly UnlockViewModel _screen;

    internal RestoreViewModel(UnlockViewModel screen, string backupPath, string targetPath)
    {
        _screen = screen;
        BackupPath = backupPath;
        TargetPath = targetPath;
    }

    /// <summary>
    /// Where a backup goes back to: the vault its backups folder belongs to ("Work.backups" beside
    /// "Work.kdbx"), else the vault on the form, else a copy beside the backup.
    /// </summary>
    internal static string TargetOf(string backup, string? selected)
    {
        var folder = Path.GetDirectoryName(Path.GetFullPath(backup))!;
        const string suffix = ".backups";
        if (folder.EndsWith(suffix, StringComparison.Ordinal))
            return folder[..^suffix.Length] + ".kdbx";
        return selected ?? Path.Combine(folder, Path.GetFileNameWithoutExtension(backup) + " restored.kdbx");
    }

    internal string BackupPath { get; }

    internal string TargetPath { get; }

    internal string BackupName => Path.GetFileName(BackupPath);

    internal string TargetName => Path.GetFileName(TargetPath);

    internal UnlockViewModel.Typed Password { get; } = new();

    internal int MaskedLength => Password.Length;

    /// <summary>What the checked backup holds, once its password has opened it.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsChecked))]
    [NotifyCanExecuteChangedFor(nameof(RestoreCommand))]
    internal partial string? Summary { get; private set; }

    internal bool IsChecked => Summary is not null;

    internal void Type(char c)
    {
        Password.Type(c);
        Changed();
    }

    internal void Backspace()
    {
        Password.Backspace();
        Changed();
    }

    internal void ClearPassword()
    {
        Password.Clear();
        Changed();
    }

    internal Task PasteAsync() => Task.CompletedTask;

    private void Changed()
    {
        Summary = null;
        OnPropertyChanged(nameof(MaskedLength));
    }

    /// <summary>Opens the backup with the typed password and says what it holds.</summary>
    [RelayCommand]
    private async Task Check()
    {
        if (Password.Length == 0)
        {
            _screen.Refuse("Type the backup's password.");
            return;
        }
        using var parts = new VaultKeyParts(Password.Utf8(), null, null, null);
        string? summary = null;
        var refused = await _screen.Busy(() =>
        {
            try
            {
                using var backup = Vault.Open(BackupPath, parts);
                var items = backup.ReadEntries().Count();
                summary = $"{BackupName} opens and holds {items} item{(items == 1 ? "" : "s")}. Restoring it replaces {TargetName}, which is kept among its backups.";
                return null;
            }
            catch (InvalidMasterPasswordException)
            {
                return "That password doesn't open this backup.";
            }
            catch (Exception exception) when (exception is VaultException or IOException or UnauthorizedAccessException)
            {
                return exception.Message;
            }
        });
        _screen.Refuse(refused);
        Summary = summary;
    }

    [RelayCommand(CanExecute = nameof(IsChecked))]
    private Task Restore() => _screen.RestoreAsync(this);

    public void Dispose() => Password.Clear();
}
