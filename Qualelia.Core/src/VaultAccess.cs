using System.Diagnostics.CodeAnalysis;

using KeePassLib;
using KeePassLib.Cryptography;
using KeePassLib.Cryptography.KeyDerivation;
using KeePassLib.Keys;
using KeePassLib.Serialization;

using Qualelia.Core.HardwareKeys;

namespace Qualelia.Core;

/// <summary>
///     One change to a vault's unlock credentials.
/// </summary>
/// <param name="SetPassword">Whether the password part is set.</param>
/// <param name="Keyfile">What happens to the keyfile part.</param>
/// <param name="KeyfilePath">The keyfile the change refers to, if any.</param>
public sealed record VaultAccessChange(
           bool                  SetPassword
         , AccessKeyfileChange   Keyfile
         , string?               KeyfilePath      = null
)
{
    /// <summary>What happens to the hardware-key part.</summary>
    public AccessHardwareKeyChange HardwareKeyChange { get; init; }

    /// <summary>The hardware key the change refers to, if any.</summary>
    public HardwareKey? HardwareKey { get; init; }
}

/// <summary>What a credentials change did and what the vault is left with.</summary>
public sealed record VaultAccessResult(
           VaultAccessOutcome Outcome
         , VaultBackup        Kept
         , KeyfileInspection  Keyfile
);

/// <summary>
///     The keyfile a change was given is a KeePass XML key file, which this build cannot read.
/// </summary>
[SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors",
                 Justification = "Mirrors the vault exceptions around it: a message and the path it concerns.")]
public sealed class UnreadableKeyfileException : VaultException
{
    /// <summary>An unreadable-keyfile exception for <paramref name="keyfilePath"/>.</summary>
    public UnreadableKeyfileException(string keyfilePath)
        : base(UnreadableKeyfile.Explain(keyfilePath)) => KeyfilePath = keyfilePath;

    /// <summary>The file that was not read.</summary>
    public string KeyfilePath { get; }
}

/// <summary>The sentence an unreadable keyfile is shown as — one source of text.</summary>
public static class UnreadableKeyfile
{
    /// <summary>The message for a keyfile that cannot be read.</summary>
    public static string Explain(string keyfilePath) =>
        $"'{keyfilePath}' is a KeePass XML key file, and this build of qualelia cannot read one: "
      + "it would use the wrong key. Nothing was opened or written. The password is not the problem.";
}

/// <summary>
///     Changed and saved, but reopening the vault with the new credentials failed. Its copy
///     from just before the change is kept at <see cref="Kept"/>.
/// </summary>
[SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors",
                 Justification = "Carries what was kept; the strongest of the guarantees that follow a failed save.")]
public sealed class VaultAccessUnconfirmedException : VaultException
{
    /// <summary>An exception with the copy made before the save and the failure that followed.</summary>
    public VaultAccessUnconfirmedException(VaultBackup kept, Exception innerException)
        : base("The vault was changed but did not open again with the new credentials. " +
               $"Its previous version is kept at '{kept.Path}' and opens with the old ones.", innerException) =>
        Kept = kept;

    /// <summary>The copy of the vault as it was before the change.</summary>
    public VaultBackup Kept { get; }
}

/// <summary>The copy of a vault's before-change state.</summary>
/// <param name="Path">The copy on disk.</param>
/// <param name="TakenAt">When it was taken.</param>
public sealed record VaultBackup(string Path, DateTimeOffset TakenAt);
