/*
 * Turns an ApprovalPrompt into the words of the agent-read approval window. The constructor copies
 * the prompt's fields once and works out the scrubbed and truncation notices. Every other member
 * is derived from those stored values each time it is read. The static helpers hold the wording,
 * so it can be used without an instance. The two notices feed both the attribution line (Says) and
 * the note under the quote (NoteOn). Whether qualelia has plain words for the field decides the
 * wording of Asked, Key and Asks.
 */
using Qualelia.Core.Approval;

namespace Qualelia.App.ViewModels;

/// <summary>The agent-read approval window: an agent has asked to read a credential, and its text is the evidence.</summary>
internal sealed class ApprovalViewModel : PromptViewModel
{
    private readonly bool _offersAlways;
    /// <summary>
    /// The raw label, which may be null. NoAlwaysText needs that null to choose the missing
    /// --client-label sentence, and the display Label's fallback would hide it.
    /// </summary>
    private readonly string _label;
    private readonly string _itemTitle;

    /// <summary>The longest title kept whole in a sentence.</summary>
    internal const int TitleLength = 32;

    /// <summary>
    /// The null-conditional keeps the base call from dereferencing a null prompt, and the guard
    /// below then rejects the null.
    /// </summary>
    internal ApprovalViewModel(ApprovalPrompt prompt) : base(prompt?.Identity)
    {
        ArgumentNullException.ThrowIfNull(prompt);

        _offersAlways = prompt.OffersAlways;
        _label = prompt.Label;
        _itemTitle = prompt.ItemTitle;
        Client = prompt.Client;
        // For display only: a missing label shows as "none configured", while _label keeps the
        // null.
        Label = prompt.Label ?? "none configured";
        Entry = prompt.Entry;
        Field = prompt.Field;
        Protected = prompt.Protected;
        Reason = prompt.Reason;
        Scrubbed = ScrubbedText(prompt);
        Truncation = TruncationText(prompt);
    }

    /// <summary>The attribution line, with the two marks the reason may carry appended in plain words.</summary>
    internal static string Says(string agent, string scrubbed, string truncation)
    {
        // Plain words for the marks, so the line says the same to every reader.
        return agent + " says" + (scrubbed.Length > 0 ? " · altered by qualelia" : string.Empty)
                               + (truncation.Length > 0 ? " · cut short" : string.Empty);
    }

    /// <summary>The small list under the quote: the marks joined on one line, or nothing when there are none.</summary>
    internal static string NoteOn(string scrubbed, string truncation)
    {
        // Empty marks are dropped before the join, so a lone mark gets no stray space: ("X", "")
        // gives "X".
        var note = string.Join(" ", new[] { scrubbed, truncation }.Where(static note => note.Length > 0));

        // When nothing is left to join, the result is null rather than an empty string.
        return note is { Length: > 0 } ? note : null;
    }

    /// <summary>The plain words for the released field, or <c>null</c> for one qualelia does not name, which rides as itself.</summary>
    internal static string FieldWords(string field) => field switch
    {
        "password" => "the password for",
        "username" => "the username for",
        "url" => "the URL for",
        "notes" => "the notes for",
        "totp" => "the one-time code for",
        _ => null
    };

    /// <summary>
    /// The item's title resting in a sentence, cut to <see cref="TitleLength"/> characters with a mark when cut.
    /// </summary>
    internal static string Titled(string title) => title.Length <= TitleLength
        ? title
        : string.Concat(title.AsSpan(0, TitleLength - 1), "…".AsSpan());

    internal override bool OffersAlways => _offersAlways;

    /// <summary>
    /// A protected item never shows the explanation, whatever the offer state.
    /// </summary>
    internal override string NoAlways => Protected ? string.Empty : NoAlwaysText(_offersAlways, _label);

    internal override string AlwaysTip => $"Don't ask again for {Agent} and this key. Change it in Agents › {Agent}.";

    /// <summary>The line shown when Always allow is not offered: why qualelia cannot remember an answer.</summary>
    internal static string NoAlwaysText(bool offersAlways, string label) => offersAlways
        ? string.Empty
        : label is null
            ? "Always allow: not offered, because this agent's bridge has no --client-label, so qualelia can't remember an answer for it."
            : $"Always allow: not offered, because qualelia keeps at most {Qualelia.Core.Agents.AgentRules.MaximumRemembered} always answers. Remove some on an agent's page to add another.";

    internal static string ScrubbedText(ApprovalPrompt prompt)
    {
        var entryAltered = prompt.EntryWasAltered;
        var reasonAltered = prompt.ReasonWasAltered;

        // The entry flag is tested first, so when both are altered the combined sentence wins.
        // With entry false and reason true the result is the reason-only sentence. With neither
        // altered it is empty, which Says and NoteOn treat as no mark.
        return entryAltered switch
        {
            true when reasonAltered => "The item and the reason are not what the vault holds and the agent sent: both were scrubbed.",
            true => "The item is not what the vault holds: the stored name was scrubbed.",
            _ when reasonAltered => "The reason is not what the agent sent: it was scrubbed.",
            _ => string.Empty
        };
    }

    internal static string TruncationText(ApprovalPrompt prompt) => prompt.ReasonWasTruncated
        ? "Cut short: the full text is hashed in the audit log."
        : string.Empty;

    internal string Quoted => Quote(Reason);

    /// <summary>
    /// The reason wrapped in a pair of curly double quotes.
    /// </summary>
    internal static string Quote(string reason) => "“" + reason + "”";

    /// <summary>The consequence sentence: who receives the credential, and that it can go further.</summary>
    internal string Consequence => Agent + " gets it and can pass it on.";

    /// <summary>
    /// Uses the whole title, where Asked cuts it with Titled.
    /// </summary>
    internal string Item => InVault(_itemTitle);

    /// <summary>The client's self-declared name, separate from <see cref="PromptViewModel.Agent"/>.</summary>
    internal string Client { get; }

    /// <summary>The advertised tool's name, so the sentence matches <c>tools/list</c> rather than naming a tool that does not exist.</summary>
    internal string Tool => Field.StartsWith("attachment ", StringComparison.Ordinal)
        ? "qualelia.request_attachment"
        : "qualelia.request_credential";

    /// <summary>The ask in plain words for the released field, or a single space when there is no better wording than the field's own name.</summary>
    internal string Asked => FieldWords(Field) is { } words ? " " + words + " " + Titled(_itemTitle) : " ";

    /// <summary>The field name rung as the ask's key, or empty when <see cref="Asked"/> already says which field it is.</summary>
    internal string Key => FieldWords(Field) is null ? Field : string.Empty;

    /// <summary>
    /// A known field reads as "Give A the password for T?", and any other, such as an attachment,
    /// reads as "Give A attachment x from T?". The title is never cut here.
    /// </summary>
    protected override string Asks => FieldWords(Field) is { } words
        ? $"Give {Agent} {words} {_itemTitle}?"
        : $"Give {Agent} {Field} from {_itemTitle}?";

    internal string Label { get; }
    internal string Entry { get; }
    internal string Field { get; }
    internal string Reason { get; }
    internal bool Protected { get; }
    internal string Scrubbed { get; }
    /// <summary>
    /// Recomputed on each read, but its inputs are fixed at construction, so its value never
    /// changes.
    /// </summary>
    internal string SaysLabel => Says(Agent, Scrubbed, Truncation);
    internal string Truncation { get; }
    internal string QuoteNote => NoteOn(Scrubbed, Truncation);
}
