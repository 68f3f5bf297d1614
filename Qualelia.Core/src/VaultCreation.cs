/*
 * Creates a new vault file after a fixed order of checks: the destination must be free, the
 * password non-empty and equal to its confirmation, any keyfile acceptable and any hardware key
 * connected. Only after these pass is the directory created and the vault built and saved.
 * Expected failures come back as a VaultCreationOutcome, with a message when the outcome is
 * Failed. Argument errors and hardware key exceptions are thrown instead.
 */
using System;
using System.IO;
using Qualelia.Core.HardwareKeys;
using Qualelia.Core.Internal;
using Qualelia.Core.Ownership;

namespace Qualelia.Core;

/// <summary>
///     Creates new vault files.
/// </summary>
public static class VaultCreation
{
    /// <summary>
    ///     Whether a vault may be created at <paramref name="path" />.
    /// </summary>
    public static VaultDestination Inspect(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        if (!File.Exists(path))
        {
            return VaultDestination.Free;
        }

        return VaultDestination.Occupied;
    }

    public static VaultCreationOutcome TryCreate(VaultClaim claim, string path, ReadOnlySpan<char> password,
        ReadOnlySpan<char> confirmation, out Vault? created, out string failure)
    {
        // These overloads pass null for the keyfile and then for the hardware key, so a
        // password-only vault goes through the same checks.
        return TryCreate(claim, path, password, confirmation, null, out created, out failure);
    }

    public static VaultCreationOutcome TryCreate(VaultClaim claim, string path, ReadOnlySpan<char> password,
        ReadOnlySpan<char> confirmation, string? keyfilePath, out Vault? created, out string failure)
    {
        return TryCreate(claim, path, password, confirmation, keyfilePath, null, out created, out failure);
    }

    public static VaultCreationOutcome TryCreate(VaultClaim claim, string path, ReadOnlySpan<char> password,
        ReadOnlySpan<char> confirmation, string? keyfilePath, HardwareKey? hardwareKey, out Vault? created,
        out string failure)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        ArgumentNullException.ThrowIfNull(claim);
        claim.CheckHolds(path, nameof(claim));
        // Both out values are set before any early return. Callers therefore see a null vault and
        // an empty failure for every outcome except Created and Failed.
        created = null;
        failure = string.Empty;

        if (Inspect(path) == VaultDestination.Occupied)
        {
            return VaultCreationOutcome.PathAlreadyExists;
        }

        if (password.IsEmpty)
        {
            return VaultCreationOutcome.EmptyPassword;
        }

        if (!password.SequenceEqual(confirmation))
        {
            return VaultCreationOutcome.PasswordsDoNotMatch;
        }

        if (keyfilePath != null)
        {
            // The keyfile and the vault are compared as full paths, so a relative keyfile path
            // naming the vault itself is still caught. Any refusal other than fragile or
            // this-vault maps to KeyfileUnusable.
            keyfilePath = Path.GetFullPath(keyfilePath);
            VaultAccessResult? refusal = Vault.RefuseAttaching(Path.GetFullPath(path), keyfilePath);
            if (refusal is not null)
            {
                return refusal.Outcome switch
                {
                    VaultAccessOutcome.KeyfileIsFragile => VaultCreationOutcome.KeyfileIsFragile,
                    VaultAccessOutcome.KeyfileIsThisVault => VaultCreationOutcome.KeyfileIsThisVault,
                    _ => VaultCreationOutcome.KeyfileUnusable,
                };
            }
        }

        if (hardwareKey != null && !hardwareKey.IsConnected())
        {
            return VaultCreationOutcome.HardwareKeyNotFound;
        }

        try
        {
            string? directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                VaultFiles.CreateDirectory(directory, false);
            }

            Vault vault = Vault.CreateWith(claim, path, password, keyfilePath, hardwareKey);
            try
            {
                // If saving fails, the vault is disposed before the exception continues. No
                // unsaved vault is handed out, and created stays null.
                vault.Save();
            }
            catch
            {
                vault.Dispose();
                throw;
            }

            created = vault;
            return VaultCreationOutcome.Created;
        }
        catch (VaultException exception) when (exception is not HardwareKeyException)
        {
            // Hardware key exceptions skip this handler and reach the caller. Other vault, IO and
            // access errors become Failed, carrying the exception message.
            failure = exception.Message;
            return VaultCreationOutcome.Failed;
        }
        catch (IOException exception)
        {
            failure = exception.Message;
            return VaultCreationOutcome.Failed;
        }
        catch (UnauthorizedAccessException exception)
        {
            failure = exception.Message;
            return VaultCreationOutcome.Failed;
        }
    }
}
