using System;

namespace Qualelia.Core;

/// <summary>
///     The vault file changed on disk since it was opened, so saving over it would discard that change.
/// </summary>
public sealed class VaultChangedOnDiskException : VaultException
{
    /// <summary>
    ///     Initializes a new instance of the <see cref='VaultChangedOnDiskException' /> class.
    /// </summary>
    public VaultChangedOnDiskException()
        : base("The vault file changed since it was opened, so saving would discard that change.")
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref='VaultChangedOnDiskException' /> class.
    /// </summary>
    /// <param name="message">The message the exception describes.</param>
    public VaultChangedOnDiskException(string message) : base(message)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref='VaultChangedOnDiskException' /> class.
    /// </summary>
    /// <param name="message">The message the exception describes.</param>
    /// <param name="innerException">The exception which caused this exception.</param>
    public VaultChangedOnDiskException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
