/*
 * Builds the text of the dialog that asks the user whether an agent may receive a linked set of
 * fields. The constructor reads the SetPrompt once and derives every fixed string from it: the
 * count, the label, the per-field rows, the one-line entry list, and the notes on what was
 * scrubbed or cut short. The remaining members are computed on each read and combine those strings
 * with the base class's Agent through ApprovalViewModel helpers. After construction nothing
 * changes, so the dialog shows exactly what the prompt held when it was opened.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Qualelia.Core.Approval;
using Qualelia.App.Resources;

namespace Qualelia.App.ViewModels;

/// <summary>
/// What asking to share a group of linked fields shows on screen.
///
/// <para>Its own type, like <see cref="LaunchApprovalViewModel"/>, because asking to leave the vault and
/// asking to hand over a set of secrets are different decisions. The tool it has to honor is shown on the
/// screen, so it can be compared with the configuration by eye. The fields are shown by <em>name</em> and
/// where they come from by their item, which are different columns: an item can hold two fields with the same
/// name side by side, and showing the name alone would hide which one was being paired.</para>
/// </summary>
internal sealed class SetApprovalViewModel : PromptViewModel
{
    /// <summary>
    /// The tool this is approving, shown on the screen so it can be compared with the configuration by eye.
    /// </summary>
    internal string Tool { get; } = "qualelia.request_linked_set";

    /// <summary>
    /// Takes the whole prompt, and the base constructor runs before this body.
    /// </summary>
    internal SetApprovalViewModel(
        SetPrompt prompt)
        : base(prompt?.Identity)
    {
        ArgumentNullException.ThrowIfNull(prompt);

        Client = prompt.Client;
        // Invariant culture keeps the digits plain, so three fields give "3" and Asks reads "Give
        // {Agent} these 3 values?".
        Count = prompt.Fields.Count.ToString(CultureInfo.InvariantCulture);
        // A null label becomes a fixed sentence, so the dialog never shows a blank where the set's
        // name belongs.
        Label = prompt.Label ?? "none configured";
        // Name and item stay in separate columns, so two same-named fields from different items
        // can still be told apart.
        Fields = [.. prompt.Fields.Select(@field => new LinkedFieldRow(@field.Field, @field.ItemTitle))];
        // Joins entry and field per item: fields user and pass, both from entry Mail, give "Mail ·
        // user, Mail · pass". No fields gives an empty string.
        Entries = string.Join(", ", prompt.Fields.Select(@field => @field.Entry + " · " + @field.Field));
        Reason = prompt.Reason;

        // The two flags pick one of four cases. Only when neither is set does Scrubbed stay empty,
        // and SaysLabel and QuoteNote read that empty value.
        Scrubbed = (prompt.EntryWasAltered, prompt.ReasonWasAltered) switch
        {
            (true, true)
                => "The items and the reason are not what the vault holds and the agent sent: both were scrubbed.",
            (true, false)
                => "An item is not what the vault holds: the stored name was scrubbed.",
            (false, true)
                => "The reason is not what the agent sent: it was scrubbed.",
            _ => string.Empty,
        };

        // Set independently of Scrubbed, so a reason can be both scrubbed and cut short, and both
        // notes then reach the helpers.
        Truncation = prompt.ReasonWasTruncated
            ? "Cut short: the full text is hashed in the audit log."
            : string.Empty;
    }

    /// <summary>Who is asking, as the prompt names them.</summary>
    internal string Client { get; }

    /// <summary>How many fields are being asked for, as text, so it can sit inside a sentence about it.</summary>
    internal string Count { get; }

    /// <summary>
    /// Uses the text form of Count, so the question and Consequence always state the same number.
    /// </summary>
    protected override string Asks => $"Give {Agent} these {Count} values?";

    /// <summary>
    /// The configured name of the set, or a plain statement that there is none: a set can be unnamed and the
    /// dialog still has to say something.
    /// </summary>
    internal string Label { get; }

    /// <summary>The fields themselves, one row per field with the item it comes from.</summary>
    internal IReadOnlyList<LinkedFieldRow> Fields { get; }

    /// <summary>The set as one line of text: each <c>entry · field</c>, separated by commas.</summary>
    internal string Entries { get; }

    /// <summary>
    /// The <em>effective</em> stated reason: what the agent sent, after the sanitizing every approval goes through.
    /// </summary>
    internal string Reason { get; }

    /// <summary>
    /// The heading in front of <see cref="Quoted"/>: whose reason it is, taking into account what was scrubbed
    /// or cut short.
    /// </summary>
    internal string SaysLabel => ApprovalViewModel.Says(Agent, Scrubbed, Truncation);

    /// <summary>What is missing in front of the quoted text, when the set's own words were trimmed or cut.</summary>
    internal string QuoteNote => ApprovalViewModel.NoteOn(Scrubbed, Truncation);

    /// <summary>The reason for sharing, as the agent sent it, quoted like every other caller word in the dialogs.</summary>
    internal string Quoted => ApprovalViewModel.Quote(Reason);

    /// <summary>
    /// What, if anything, was removed from what the agent sent before the user was asked, across the set's entry
    /// names and the reason. Empty when neither changed, so the dialog says nothing that is not so.
    /// </summary>
    internal string Scrubbed { get; }

    /// <summary>
    /// What, if anything, was cut off from the reason rather than removed. Empty when it was not cut.
    /// </summary>
    internal string Truncation { get; }

    /// <summary>
    /// The consequence of allowing the set, as one sentence: the agent gets the <em>count</em> of values and
    /// can pass them on.
    /// </summary>
    internal string Consequence => $"{Agent} gets all {Count} and can pass them on.";
}
