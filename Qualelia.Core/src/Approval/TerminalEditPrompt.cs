/*
 * Turns a terminal edit and its preview into a confirmation prompt, copying the item and changes
 * and prefixing the verb with "qualelia ".
 */
using Qualelia.Core.Editing;

namespace Qualelia.Core.Approval;

public sealed record TerminalEditPrompt
{
    public required string Command { get; init; }
    public required string Item { get; init; }
    public required IReadOnlyList<string> Changes { get; init; }
    public string OriginText { get; init; } = "asked from a terminal; any program you run could have typed it";
    public bool DeletesForGood { get; init; }

    public static TerminalEditPrompt For(TerminalEdit edit, EditPreview preview)
    {
        ArgumentNullException.ThrowIfNull(edit);
        ArgumentNullException.ThrowIfNull(preview);

        return new()
        {
            Command = "qualelia " + edit.Verb,
            Item = preview.Item,
            Changes = preview.Changes,
            DeletesForGood = preview.Action == EditAction.Remove && !preview.Recycles
        };
    }
}
