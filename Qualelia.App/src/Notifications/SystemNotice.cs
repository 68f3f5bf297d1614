/*
 * Defines a fixed set of notices, each pairing its text and action label with flags. The private
 * constructor means the two static instances are the only ones.
 */
using System.Collections.Generic;

namespace Qualelia.App.Notifications;

internal sealed class SystemNotice
{
    /// <summary>
    /// This notice is time sensitive, so macOS posts it with the time-sensitive interruption level.
    /// </summary>
    internal static readonly SystemNotice RequestWaiting = new(
        "request-waiting", "A request is waiting for your answer",
        "Show the prompt to see who is asking and for what.", "Show the prompt", true, true);
    internal static readonly SystemNotice VaultLocked = new(
        "vault-locked", "An agent asked for a locked vault",
        "It was refused. Unlock the vault in qualelia, then ask the agent to try again.", "Open qualelia",
        false, false);

    SystemNotice(string kind, string title, string body, string action, bool timeSensitive,
        bool comesWithPrompt)
    {
        Kind = kind;
        Title = title;
        Body = body;
        Action = action;
        TimeSensitive = timeSensitive;
        ComesWithPrompt = comesWithPrompt;
    }

    internal string Kind { get; }
    internal string Title { get; }
    internal string Body { get; }
    internal string Action { get; }
    internal bool TimeSensitive { get; }
    internal bool ComesWithPrompt { get; }

    /// <summary>
    /// macOS registers one category, with its action, per entry, so a notice left out of this list
    /// gets no registered action.
    /// </summary>
    internal static IReadOnlyList<SystemNotice> All { get; } = new[] { RequestWaiting, VaultLocked };
}
