/*
 * Lists the results an attempt to open a database can report, from success through a wrong
 * password or a missing or non-KDBX file to several kinds of failure.
 */
namespace Qualelia.App.Session;

/// <summary>The outcome of opening a database.</summary>
internal enum UnlockOutcome
{
    /// <summary>
    /// The only success value; every other member names a way that opening fell short.
    /// </summary>
    Opened,
    WrongPassword,
    NotFound,
    NotAKdbx,
    Failed,

    /// <summary>The key file named for the database could not be used.</summary>
    KeyfileUnusable,

    /// <summary>The database is held open elsewhere.</summary>
    HeldElsewhere,

    /// <summary>The hardware key was out of reach, or refused to sign.</summary>
    HardwareKeyFailed,

    /// <summary>Quick unlock was refused.</summary>
    QuickUnlockRefused,

    /// <summary>The key protecting the database changed.</summary>
    KeyChanged,
}
