using System.Collections.Concurrent;

namespace Qualelia.Core.Account;

/// <summary>What happened when this same pc was asked to confirm a sign-in.</summary>
public sealed record SignInLinkOutcome(SignInLinkEnd End, SignedInAccount? Account, string Message);

/// <summary>How that pc's answer turned out.</summary>
public enum SignInLinkEnd
{
    /// <summary>The sign-in went through on the service side; this pc's own watcher collects the result.</summary>
    Confirmed,

    /// <summary>This pc holds no open sign-in by that id.</summary>
    NotAskedHere,

    /// <summary>Too old; sign in again.</summary>
    Expired,

    /// <summary>The service refused, or could not be reached; the message says why.</summary>
    Failed,

    /// <summary>The code was not the one the sign-in page shows.</summary>
    WrongCode,

    /// <summary>Signed in; the outcome carries the account.</summary>
    SignedIn,
}
