/*
 * Signals a failed restore. As a VaultException, it is caught by handlers of the base type, and it
 * has no default message.
 */
using System;

namespace Qualelia.Core;

/// <summary>
///     A vault could not be restored from a backup.
/// </summary>
public sealed class VaultRestoreException : VaultException
{
    public VaultRestoreException()
    {
    }

    public VaultRestoreException(string message) : base(message)
    {
    }

    public VaultRestoreException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
