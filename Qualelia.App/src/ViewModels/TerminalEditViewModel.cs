/*
 * Holds the text and choices shown when a terminal asks to change or permanently delete an entry,
 * copied from a TerminalEditPrompt; the requester is always the shared Terminal identity.
 */
using Qualelia.App.Resources;
using Qualelia.Core.Approval;

namespace Qualelia.App.ViewModels;

/// <summary>A terminal is asking to change an entry, or delete one for good.</summary>
internal sealed class TerminalEditViewModel : PromptViewModel
{
    internal static readonly RequesterIdentity Terminal = new("A terminal", null, false);

    internal TerminalEditViewModel(TerminalEditPrompt prompt) : base(Terminal)
    {
        ArgumentNullException.ThrowIfNull(prompt);
        Command = prompt.Command;
        Item = prompt.Item;
        Question = $"Let a terminal change {prompt.Item}?";
        Changes = prompt.Changes;
        DeletesForGood = prompt.DeletesForGood;
    }

    internal string Command { get; }
    internal string Item { get; }
    internal string Question { get; }
    protected override string Asks { get { return $"{Question} {Command}"; } }
    internal IReadOnlyList<string> Changes { get; }
    internal bool DeletesForGood { get; }
    /// <summary>
    /// For a permanent delete the key hint is blank and AnswersReturn is false, so only an ordinary
    /// change is tied to the Return key.
    /// </summary>
    internal string AllowLabel { get { return DeletesForGood ? "Delete for good" : "Allow"; } }
    internal string AllowKey { get { return DeletesForGood ? string.Empty : "↩"; } }
    internal override bool AnswersReturn { get { return !DeletesForGood; } }
    internal string Warning { get; } = "Any program you run could have sent this. Allow only a change you made.";
}
