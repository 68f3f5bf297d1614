/*
 * Signals a failed backup. Unlike the unlock and changed-on-disk exceptions, its parameterless
 * constructor supplies no message of its own.
 */
using System;

namespace Qualelia.Core;

/// <summary>
///     A vault backup could not be made or read.
/// </summary>
public sealed class VaultBackupException : VaultException
{
    public VaultBackupException()
    {
    }

    public VaultBackupException(string message) : base(message)
    {
    }

    public VaultBackupException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
