/*
 * Reports on share links: why creating one failed, how opening one ended, and whether its view is
 * spent.
 */
namespace Qualelia.Core.Sharing;

/// <summary>
/// Whether creating a share took and why not.
/// </summary>
public enum ShareFailure
{
    /// <summary>
    /// None is zero, so a default value means no failure.
    /// </summary>
    None,
    Unavailable,
    Refused,
    TooLarge,
    RateLimited,
    Network,
    Protocol,
    AccountRequired,
    /// <summary>The link is dead; a retry will not change it.</summary>
    Gone,
    /// <summary>The server answered, but not in a form this client reads.</summary>
    Bad,
    /// <summary>The server went away mid-exchange, after the request may have been acted on.</summary>
    ServerMissing,
}

/// <summary>
/// What happened when a share link was opened.
/// </summary>
public enum ShareOpenEnd { Opened, NeedsPassphrase, WrongPassphrase, Gone, Failed, SignInExpired }

/// <summary>
/// Whether the view a share link allows is known to be spent.
/// </summary>
public enum ShareViewSpent { No, Yes, Maybe }
