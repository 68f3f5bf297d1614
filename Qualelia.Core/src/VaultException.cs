/*
 * Base type of the vault exceptions. VaultCreation catches it to report Failed, letting hardware
 * key exceptions through.
 */
using System;

namespace Qualelia.Core;

/// <summary>
///     A vault could not be read, written or changed.
/// </summary>
public class VaultException : Exception
{
    public VaultException()
    {
    }

    public VaultException(string message) : base(message)
    {
    }

    public VaultException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
