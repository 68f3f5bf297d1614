/*
 * Signals a failed unlock. The parameterless message covers both a wrong password and an
 * unreadable file, because this exception alone does not tell the two apart.
 */
using System;

namespace Qualelia.Core;

/// <summary>
///     The master password is incorrect, or the file is not a readable KeePass database.
/// </summary>
public sealed class InvalidMasterPasswordException : VaultException
{
    public InvalidMasterPasswordException()
        : base("The master password is incorrect, or the vault is not a readable KeePass database.")
    {
    }

    public InvalidMasterPasswordException(string message) : base(message)
    {
    }

    public InvalidMasterPasswordException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
