using System;
using Qualelia.Core.Sharing;

namespace Qualelia.Core.Account {
    /// <summary>The answer to ONE poll: where the attempt stands, the installation's account
    /// once signed in, any failure, and an optional back-off before the next poll.</summary>
    public sealed record LoginPollAnswer(
        LoginPoll State,
        SignedInAccount? Account,
        ShareFailure Failure,
        TimeSpan? RetryAfter = null,
        bool Temporary = false);

    /// <summary>
    /// Locally stored facts about the installation's account: its e-mail address and when it
    /// was created.
    /// </summary>
    public sealed record AccountDetails(string Email, DateTimeOffset CreatedAt);
}
