/*
 * Changes the vault's unlock credentials (the settings' Change vault access): the current password
 * is asked first, then the new password, keyfile and hardware-key parts are checked and put
 * together with the parts kept. The file's state before the change is kept among the backups, the
 * vault is saved under the new key and read back with it, so a change that would not open again is
 * reported with the copy that still opens with the old credentials.
 */
using System.Security.Cryptography;
using KeePassLib.Keys;
using Qualelia.Core.HardwareKeys;
using Qualelia.Core.Internal;

namespace Qualelia.Core;

public sealed partial class Vault
{
    /// <summary>Whether a key file is one of the vault's key parts.</summary>
    public bool HasKeyfile => Live.MasterKey.ContainsType(typeof(KcpKeyFile));

    /// <summary>Applies <paramref name="change"/>, once <paramref name="current"/> is the vault's password.</summary>
    /// <exception cref="InvalidMasterPasswordException">The current password is not the vault's.</exception>
    /// <exception cref="VaultAccessUnconfirmedException">Saved, but the vault did not open again with the new key.</exception>
    public VaultAccessResult ChangeAccess(ReadOnlySpan<char> current, VaultAccessChange change,
        ReadOnlySpan<char> password, ReadOnlySpan<char> confirmation)
    {
        ArgumentNullException.ThrowIfNull(change);
        var key = Live.MasterKey;
        var oldPassword = key.UserKeys.OfType<KcpPassword>().FirstOrDefault();
        var currentUtf8 = Utf8(current);
        try
        {
            if (oldPassword is not null && !CryptographicOperations.FixedTimeEquals(
                    SHA256.HashData(currentUtf8), oldPassword.KeyData.ReadData()))
                throw new InvalidMasterPasswordException();
        }
        finally
        {
            CryptographicOperations.ZeroMemory(currentUtf8);
        }

        var oldKeyfile = key.UserKeys.OfType<KcpKeyFile>().FirstOrDefault();
        var oldHardware = key.UserKeys.OfType<ChallengeResponseKey>().FirstOrDefault();
        var keyfilePath = change.KeyfilePath is { } given ? System.IO.Path.GetFullPath(given) : null;
        var inspection = keyfilePath is null ? default : InspectKeyfile(keyfilePath);
        VaultAccessResult Result(VaultAccessOutcome outcome) =>
            new(outcome, new VaultBackup(Path, DateTimeOffset.UtcNow), inspection);

        if (!change.SetPassword && change.Keyfile == AccessKeyfileChange.Keep
            && change.HardwareKeyChange == AccessHardwareKeyChange.Keep)
            return Result(VaultAccessOutcome.NothingToChange);
        if (change.SetPassword && password.IsEmpty)
            return Result(VaultAccessOutcome.EmptyPassword);
        if (change.SetPassword && !password.SequenceEqual(confirmation))
            return Result(VaultAccessOutcome.PasswordsDoNotMatch);
        if (!change.SetPassword && oldPassword is null)
            return Result(VaultAccessOutcome.WouldLeaveNoPassword);
        if (change.Keyfile == AccessKeyfileChange.Remove && oldKeyfile is null)
            return Result(VaultAccessOutcome.NoKeyfileToRemove);
        if (change.Keyfile == AccessKeyfileChange.Attach)
        {
            if (keyfilePath is null)
                return Result(VaultAccessOutcome.KeyfileUnusable);
            if (RefuseAttaching(Path, keyfilePath) is { } refused)
                return refused;
        }
        if (change.HardwareKeyChange == AccessHardwareKeyChange.Remove && oldHardware is null)
            return Result(VaultAccessOutcome.NoHardwareKeyToRemove);
        if (change.HardwareKeyChange == AccessHardwareKeyChange.Attach && change.HardwareKey is null)
            return Result(VaultAccessOutcome.HardwareKeyNotFound);

        var next = new CompositeKey();
        if (change.SetPassword)
        {
            var utf8 = Utf8(password);
            try
            {
                next.AddUserKey(new KcpPassword(utf8));
            }
            finally
            {
                CryptographicOperations.ZeroMemory(utf8);
            }
        }
        else
        {
            next.AddUserKey(oldPassword!);
        }
        if (change.Keyfile == AccessKeyfileChange.Attach) next.AddUserKey(new KcpKeyFile(keyfilePath!));
        else if (change.Keyfile == AccessKeyfileChange.Keep && oldKeyfile is not null) next.AddUserKey(oldKeyfile);
        var hardware = change.HardwareKeyChange switch
        {
            AccessHardwareKeyChange.Attach => change.HardwareKey,
            AccessHardwareKeyChange.Remove => null,
            _ => HardwareKey,
        };
        if (hardware is not null) next.AddUserKey(new ChallengeResponseKey(hardware));

        if (!SameDigest(VaultFiles.Digest(Path), _fileDigest))
            throw new VaultChangedOnDiskException();
        var kept = KeepCopy(Path);
        Live.MasterKey = next;
        HardwareKey = hardware;
        Write();
        try
        {
            _ = Load(File.ReadAllBytes(Path), Path, next);
        }
        catch (Exception exception) when (exception is VaultException or IOException)
        {
            throw new VaultAccessUnconfirmedException(kept, exception);
        }
        return new VaultAccessResult(VaultAccessOutcome.Changed, kept, inspection);
    }
}
