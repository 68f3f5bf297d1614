/*
 * The settings' Change vault access form: the current master password, then for each part of the
 * key (password, key file, hardware key) whether it is kept, set or removed, the new password
 * twice, a review of what will change, and the change itself through Vault.ChangeAccess on the
 * open session. The typed secrets are wiped when the form closes or the change has run.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

internal sealed partial class SettingsViewModel
{
    /// <summary>
    /// Each buffer holds one typed password. ChangeAccess hands their Chars to the vault, and
    /// WipeTyped clears all three.
    /// </summary>
    private readonly UnlockViewModel.Typed _current = new(), _new = new(), _confirm = new();
    /// <summary>
    /// Set by PickKeyfile when the key file choice turns to Attach, and cleared by WipeTyped. It is
    /// passed to VaultAccessChange whatever the key file choice is.
    /// </summary>
    private string? _keyfile;

    /// <summary>The vault's key parts now, in one line.</summary>
    internal string AccessFactors => _session.Unlocked is { } vault
        ? Strings.Password + (vault.HasKeyfile ? " + " + Strings.KeyFile : string.Empty)
            + (vault.HardwareKey is not null ? " + YubiKey" : string.Empty)
        : string.Empty;

    [ObservableProperty]
    internal partial bool IsAccessFormOpen { get; private set; }

    /// <summary>
    /// Set by ReviewAccessChange, and reset by ConfirmAccessChange, CloseAccessForm and
    /// OpenAccessForm.
    /// </summary>
    [ObservableProperty]
    internal partial bool IsReviewingAccess { get; private set; }

    /// <summary>
    /// Holds the review's summary, the outcome of a confirm, or an exception's message written
    /// inside ChangeAccess.
    /// </summary>
    [ObservableProperty]
    internal partial string? AccessMessage { get; private set; }

    /// <summary>
    /// The password reuses KeyfileChoice, where Attach means a new password. It has no Remove, so
    /// this list offers nothing that drops the password.
    /// </summary>
    internal IReadOnlyList<AccessChangeChoice> PasswordChoices { get; } =
        [new(KeyfileChoice.Keep, Strings.KeepAsItIs), new(KeyfileChoice.Attach, Strings.SetANewMasterPassword)];

    internal IReadOnlyList<AccessChangeChoice> KeyfileChoices { get; } =
        [new(KeyfileChoice.Keep, Strings.KeepAsItIs), new(KeyfileChoice.Attach, Strings.UnlockWithAKeyFileToo), new(KeyfileChoice.Remove, Strings.StopUsingAKeyFile)];

    internal IReadOnlyList<AccessChangeChoice> HardwareKeyChoices { get; } =
        [new(KeyfileChoice.Keep, Strings.KeepAsItIs), new(KeyfileChoice.Attach, Strings.AddAYubiKey), new(KeyfileChoice.Remove, Strings.RemoveKey)];

    /// <summary>
    /// OpenAccessForm puts this and the other two choices back on their first item, Keep.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SetsPassword))]
    internal partial AccessChangeChoice PasswordChange { get; set; }

    /// <summary>
    /// This is the first argument of VaultAccessChange; the new and confirming buffers are passed
    /// to the vault either way.
    /// </summary>
    internal bool SetsPassword => PasswordChange.Choice == KeyfileChoice.Attach;

    [ObservableProperty]
    internal partial AccessChangeChoice KeyfileChange { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowsHardwareKeyWarning))]
    internal partial AccessChangeChoice HardwareKeyChange { get; set; }

    internal bool ShowsHardwareKeyWarning => HardwareKeyChange.Choice == KeyfileChoice.Attach;

    /// <summary>Where the typed current, new and confirming passwords go.</summary>
    internal ISecretSink CurrentPassword => field ??= new TypedSink(_current, () => OnPropertyChanged(nameof(CurrentPasswordLength)));
    /// <summary>
    /// Each sink is made on first read through field ??=. After every edit it raises the matching
    /// length, so a masked field can show how many characters it holds without reading the secret.
    /// </summary>
    internal ISecretSink NewPassword => field ??= new TypedSink(_new, () => OnPropertyChanged(nameof(NewPasswordLength)));
    internal ISecretSink ConfirmPassword => field ??= new TypedSink(_confirm, () => OnPropertyChanged(nameof(ConfirmPasswordLength)));

    internal int CurrentPasswordLength => _current.Length;
    internal int NewPasswordLength => _new.Length;
    internal int ConfirmPasswordLength => _confirm.Length;

    /// <summary>
    /// Choosing Attach starts the picker at once without awaiting it, and the path lands in
    /// _keyfile when it returns. With no picker, Attach leaves _keyfile as it was.
    /// </summary>
    partial void OnKeyfileChangeChanged(AccessChangeChoice value)
    {
        if (value.Choice == KeyfileChoice.Attach && _picker is not null)
            _ = PickKeyfile();
    }

    /// <summary>
    /// Called only after OnKeyfileChangeChanged has checked _picker for null.
    /// </summary>
    private async Task PickKeyfile() => _keyfile = await _picker!.PickKeyFileAsync();

    [RelayCommand]
    private void OpenAccessForm()
    {
        (PasswordChange, KeyfileChange, HardwareKeyChange) = (PasswordChoices[0], KeyfileChoices[0], HardwareKeyChoices[0]);
        // A fresh form drops the last message and any review still showing.
        AccessMessage = null;
        IsReviewingAccess = false;
        IsAccessFormOpen = true;
    }

    [RelayCommand]
    private void CloseAccessForm()
    {
        // The chained assignment sets both flags to false. The typed passwords and picked key file
        // are then wiped, so a closed form keeps no secret.
        IsAccessFormOpen = IsReviewingAccess = false;
        WipeTyped();
    }

    /// <summary>Shows what will change before it is changed.</summary>
    [RelayCommand]
    private void ReviewAccessChange()
    {
        // Only the choices that are not Keep are named. For example, with the password kept, a key
        // file attached and the YubiKey removed, the message is those two choices' labels joined
        // by a space. If everything is kept, it is an empty string.
        AccessMessage = string.Join(" ", new[] { PasswordChange, KeyfileChange, HardwareKeyChange }
            .Where(choice => choice.Choice != KeyfileChoice.Keep).Select(choice => choice.Label));
        IsReviewingAccess = true;
    }

    /// <summary>Changes the vault's access as the form says.</summary>
    [RelayCommand]
    private void ConfirmAccessChange()
    {
        // The casts carry each KeyfileChoice across to the vault's change enums by its underlying
        // value.
        var result = ChangeAccess(
            new VaultAccessChange(SetsPassword, (AccessKeyfileChange)KeyfileChange.Choice, _keyfile)
            {
                HardwareKeyChange = (AccessHardwareKeyChange)HardwareKeyChange.Choice,
            });
        // For a refusal, the vault's own outcome picks the text, and any outcome not listed gets
        // the key file message. The default arm keeps AccessMessage, so Unconfirmed and Failed
        // show the message ChangeAccess wrote.
        AccessMessage = result.Outcome switch
        {
            AccessChangeOutcome.Changed => $"Changed. The vault as it was is kept at {result.Result!.Kept.Path}.",
            AccessChangeOutcome.Refused => result.Result!.Outcome switch
            {
                VaultAccessOutcome.NothingToChange => "Nothing to change: every part is kept as it is.",
                VaultAccessOutcome.EmptyPassword => "Type a new master password.",
                VaultAccessOutcome.PasswordsDoNotMatch => "The two new passwords don't match. Type the same password twice.",
                VaultAccessOutcome.WouldLeaveNoPassword => "The vault would be left without a master password.",
                VaultAccessOutcome.NoKeyfileToRemove => "This vault has no key file to stop using.",
                VaultAccessOutcome.NoHardwareKeyToRemove => "This vault has no YubiKey to remove.",
                VaultAccessOutcome.HardwareKeyNotFound => "No YubiKey was found. Plug one in and try again.",
                _ => "That key file can't be used for this vault. Choose another.",
            },
            AccessChangeOutcome.WrongPassword => "That is not the vault's current master password.",
            AccessChangeOutcome.Locked => "The vault locked; nothing was changed.",
            AccessChangeOutcome.ChangedOnDisk => "Another program changed the vault file; nothing was changed.",
            _ => AccessMessage,
        };
        IsReviewingAccess = false;
        // The form closes and the secrets are wiped only on success; on any other outcome the
        // typed passwords stay for another try. AccessFactors and BackupsSummary are raised
        // because the vault's key parts and kept copies have changed.
        if (result.Outcome == AccessChangeOutcome.Changed)
        {
            IsAccessFormOpen = false;
            WipeTyped();
            OnPropertyChanged(nameof(AccessFactors));
            OnPropertyChanged(nameof(BackupsSummary));
        }
    }

    /// <summary>Runs the change on the open vault with the passwords typed into the form.</summary>
    internal AccessChangeResult ChangeAccess(VaultAccessChange change)
    {
        // With no session lifetime, or no vault open for it, nothing is tried and the result is
        // Locked.
        if (_session.Lifetime is not { } lifetime || _session.UnlockedFor(lifetime) is not { } vault)
            return new(AccessChangeOutcome.Locked);
        try
        {
            var result = vault.ChangeAccess(_current.Chars, change, _new.Chars, _confirm.Chars);
            // Touch runs after any outcome the vault returns, refusals included, but not after an
            // exception.
            _session.Touch();
            return new(result.Outcome == VaultAccessOutcome.Changed ? AccessChangeOutcome.Changed : AccessChangeOutcome.Refused, result);
        }
        catch (InvalidMasterPasswordException)
        {
            return new(AccessChangeOutcome.WrongPassword);
        }
        catch (VaultChangedOnDiskException)
        {
            return new(AccessChangeOutcome.ChangedOnDisk);
        }
        catch (VaultAccessUnconfirmedException unconfirmed)
        {
            // This catch and the next write AccessMessage here, and ConfirmAccessChange's default
            // arm keeps it.
            AccessMessage = unconfirmed.Message;
            return new(AccessChangeOutcome.Unconfirmed);
        }
        catch (Exception exception) when (exception is VaultException or IOException or UnauthorizedAccessException)
        {
            AccessMessage = exception.Message;
            return new(AccessChangeOutcome.Failed);
        }
        catch (ObjectDisposedException)
        {
            // A vault disposed during the change is reported as locked.
            return new(AccessChangeOutcome.Locked);
        }
    }

    /// <summary>
    /// Clears the three buffers and the picked key file, then raises each length so the masked
    /// fields show empty.
    /// </summary>
    private void WipeTyped()
    {
        _current.Clear();
        _new.Clear();
        _confirm.Clear();
        _keyfile = null;
        OnPropertyChanged(nameof(CurrentPasswordLength));
        OnPropertyChanged(nameof(NewPasswordLength));
        OnPropertyChanged(nameof(ConfirmPasswordLength));
    }

    /// <summary>A masked field's secret, typed into one of the form's buffers.</summary>
    private sealed class TypedSink(UnlockViewModel.Typed typed, Action changed) : ISecretSink
    {
        public void Type(char value)
        {
            // The buffer is changed before the callback, so the length read by the binding is
            // already current.
            typed.Type(value);
            changed();
        }

        public void Backspace()
        {
            typed.Backspace();
            changed();
        }

        public void Clear()
        {
            typed.Clear();
            changed();
        }

        /// <summary>
        /// Pasting completes at once and adds nothing to the buffer.
        /// </summary>
        public Task Paste() => Task.CompletedTask;
    }
}
