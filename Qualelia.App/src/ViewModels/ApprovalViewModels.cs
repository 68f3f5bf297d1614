/*
 * Turns approval prompts into what the prompt window binds to. ItemChangeViewModel reads an
 * ItemChangePrompt once, in its constructor, and fixes the question, the explainer and the scrub
 * and truncation notes from the change kind. A change that deletes for good also loses its Return
 * shortcut and gets a plainer Allow label. ItemPickViewModel turns the prompt's candidates into
 * PickRow lines in the same order, lets the user pick one, and records the picked row's index
 * until the prompt is answered. ItemSecurity sums up a list of password problems into a title and
 * an explanation.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Qualelia.App.Resources;
using Qualelia.Core.Approval;

namespace Qualelia.App.ViewModels;

/// <summary>
/// A tool changing what is in the vault on a client's behalf. The prompt
/// says what the change does and whether it can be undone.
/// </summary>
internal sealed class ItemChangeViewModel : PromptViewModel
{
    internal string Tool { get; } = "qualelia.request_item_change";

    /// <summary>
    /// The null-conditional avoids dereferencing a null prompt while the base argument is
    /// evaluated, which happens before this body runs, so the argument itself cannot throw a
    /// NullReferenceException.
    /// </summary>
    internal ItemChangeViewModel(ItemChangePrompt prompt) : base(prompt?.Identity)
    {
        ArgumentNullException.ThrowIfNull(prompt);
        _itemTitle = prompt.ItemTitle;
        Client = prompt.Client;
        // A missing label is shown as "none configured" rather than left blank.
        Label = prompt.Label ?? "none configured";
        Entry = prompt.Item;
        Change = prompt.Says;
        DeletesForGood = prompt.DeletesForGood;
        // Trash and Expire get their own wording, and every other kind, Create included, is asked
        // as a deletion for good. An expiry date is written as yyyy-MM-dd with the invariant
        // culture, so it reads the same whatever the user's locale.
        Question = prompt.Change switch
        {
            ItemChangeKind.MoveToTrash => $"Let {Agent} move {_itemTitle} to Trash?",
            ItemChangeKind.MarkExpired =>
                prompt.Expires is { } date
                    ? $"Let {Agent} mark {_itemTitle} as expired on {date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}?"
                    : $"Let {Agent} mark {_itemTitle} as expired now?",
            _ => $"Let {Agent} delete {_itemTitle} for good?",
        };
        Reason = prompt.Reason;
        // An empty string stands for "not scrubbed", as it does for "not cut short" on the next
        // line. The shared helpers below receive both strings either way.
        Scrubbed = prompt.WasAltered ? "The item or the reason is not what the agent sent: it was scrubbed." : string.Empty;
        Truncation = prompt.ReasonWasTruncated ? "Cut short: the full text is hashed in the audit log." : string.Empty;
        // Only Trash promises a restore. Create, with or without a known creation day, says the
        // item cannot come back, and any other kind falls to the text about the item's history.
        Explainer = prompt.Change switch
        {
            ItemChangeKind.MoveToTrash => "It moves to Trash now, where you can restore it.",
            ItemChangeKind.Delete when prompt.Created is { } day =>
                "An agent created it on " + day.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + ". " +
                "Trash will not hold it, and nothing can bring it back.",
            ItemChangeKind.Delete => "An agent created it. Trash will not hold it, and nothing can bring it back.",
            _ => "qualelia saves this in the vault now; the item's history keeps how it was.",
        };
    }

    internal string Client { get; }

    internal string Label { get; }

    internal string Entry { get; }

    internal string Item => InVault(_itemTitle);

    internal string Change { get; }

    internal string Question { get; }

    internal bool DeletesForGood { get; }

    /// <summary>
    /// With DeletesForGood the button names the act, and AllowKey shows no Return hint, matching
    /// AnswersReturn being false.
    /// </summary>
    internal string AllowLabel => DeletesForGood ? "Delete for good" : "Allow";

    internal string AllowKey => DeletesForGood ? string.Empty : "↩";

    /// <summary>A deletion for good is never answered by Return.</summary>
    internal override bool AnswersReturn => !DeletesForGood;

    internal string Explainer { get; }

    internal string Reason { get; }

    /// <summary>
    /// SaysLabel, QuoteNote and Quoted are worked out on every read from Agent, Scrubbed,
    /// Truncation and Reason. ItemPickViewModel builds the same three the same way.
    /// </summary>
    internal string SaysLabel => ApprovalViewModel.Says(Agent, Scrubbed, Truncation);

    internal string QuoteNote => ApprovalViewModel.NoteOn(Scrubbed, Truncation);

    internal string Quoted => ApprovalViewModel.Quote(Reason);

    internal string Scrubbed { get; }

    internal string Truncation { get; }

    protected override string Asks => Question;

    private readonly string _itemTitle;
}

/// <summary>
/// One row of the cheat sheet: a title and where it lives, never its
/// contents.
/// </summary>
internal sealed record PickRow(string Title, string Details, string Field,
    bool Protected)
{
    /// <summary>
    /// What a screen reader says for the row. The protected state is a word
    /// here, not only a visual cue.
    /// </summary>
    internal string Spoken => Protected ? $"{Title}, {Details}, protected" : $"{Title}, {Details}";
}

/// <summary>
/// An item the tool named rather than addressed: which of them it wants.
/// The rows are titles and where each lives, never contents.
/// </summary>
internal sealed partial class ItemPickViewModel : PromptViewModel
{
    internal string Tool { get; } = "qualelia.request_credential";

    internal ItemPickViewModel(ApprovalPrompt prompt) : base(prompt?.Identity)
    {
        ArgumentNullException.ThrowIfNull(prompt);
        // _label keeps the raw label, which may be null, for NoAlwaysText, while Label below
        // carries the display fallback.
        _offersAlways = prompt.OffersAlways;
        _label = prompt.Label;
        _candidates = prompt.Candidates;
        // Each row names where its item lives and whether it is protected,
        // so two entries under one name are told apart before one of them
        // is spent from. A cheat sheet: titles and places, never contents.
        Rows = [.. _candidates.Select(candidate => new PickRow(candidate.Title, Details(candidate),
            prompt.Field, candidate.Protected))];
        Client = prompt.Client;
        Label = prompt.Label ?? "none configured";
        Entry = prompt.Entry;
        Field = prompt.Field;
        _itemTitle = prompt.ItemTitle;
        Reason = prompt.Reason;
        Scrubbed = ApprovalViewModel.ScrubbedText(prompt);
        Truncation = ApprovalViewModel.TruncationText(prompt);
    }

    /// <summary>
    /// Built once from the candidates in their order, so a row's index is also its candidate's
    /// index.
    /// </summary>
    internal System.Collections.Generic.IReadOnlyList<PickRow> Rows { get; }

    /// <summary>
    /// Setting it also raises a change for PickedIsProtected, which is derived from it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(PickedIsProtected))]
    internal partial PickRow? Picked { get; set; }

    partial void OnPickedChanged(PickRow? value)
    {
        // The index is frozen once the prompt is answered, so PickedIndex keeps reporting the row
        // picked at that moment. Clearing the pick stores -1, and picking the second row stores 1.
        // It is written with Volatile to pair with the Volatile read in PickedIndex. Refresh runs
        // either way.
        if (!IsAnswered) System.Threading.Volatile.Write(ref _picked, value is null ? -1 : IndexOf(value));
        Refresh();
    }

    private int IndexOf(PickRow row)
    {
        // This matches by reference, not by the record's value equality. Two candidates with the
        // same title, details, field and protection would compare equal, and value equality would
        // always find the first of them.
        for (var index = 0; index < Rows.Count; index++)
            if (ReferenceEquals(Rows[index], row)) return index;
        return -1;
    }

    /// <summary>Allow waits until an item is picked.</summary>
    protected override bool CanAllow => Picked is not null;

    /// <summary>
    /// The question as read aloud: what is asked for, and how many items
    /// answer to it.
    /// </summary>
    protected override string Asks
    {
        get
        {
            // FieldWords gives null for a field it has no words for. The raw field name is then
            // said and the title moves after "named"; with three rows that reads "… 3 items named
            // <title> answer to it".
            var what = ApprovalViewModel.FieldWords(Field);
            return what is null
                // A field outside the list: say the name.
                ? $"Give {Agent} {Field}? {Rows.Count} items named {_itemTitle} answer to it"
                : $"Give {Agent} {what} {_itemTitle}? {Rows.Count} items answer to it";
        }
    }

    internal string Field { get; }

    internal string Item => InVault(_itemTitle);

    internal override bool OffersAlways => _offersAlways;

    internal override string AlwaysTip =>
        $"Don't ask again for {Agent} and this key: it gets the item you pick whenever it asks for {_itemTitle}. Change it in Agents › {Agent}.";

    /// <summary>
    /// Without a protected row, the text depends on whether Always is offered and on the raw label.
    /// </summary>
    internal override string NoAlways
    {
        // Protected is the stronger reason, so its note is the one said
        // when Always is not offered.
        get => AnyProtected ? "Always allow: not offered, because an item here is protected and asked about every time." : ApprovalViewModel.NoAlwaysText(_offersAlways, _label);
    }

    /// <summary>True when any row is protected.</summary>
    internal bool AnyProtected => Rows.Any(row => row.Protected);

    /// <summary>
    /// False while nothing is picked.
    /// </summary>
    internal bool PickedIsProtected => Picked?.Protected ?? false;

    /// <summary>
    /// What is asked for, with the item's title; a single space for a field
    /// outside the list, whose name is shown by <see cref="Key"/> instead.
    /// </summary>
    internal string Asked
    {
        get
        {
            // Known field words are followed by the title as ApprovalViewModel.Titled renders it,
            // and both results start with a space.
            var words = ApprovalViewModel.FieldWords(Field);
            return words is null ? " " : $" {words} {ApprovalViewModel.Titled(_itemTitle)}";
        }
    }

    /// <summary>
    /// Empty whenever Asked has words, so exactly one of Asked and Key names the field.
    /// </summary>
    internal string Key => ApprovalViewModel.FieldWords(Field) is null ? Field : string.Empty;

    internal string Consequence => Agent + " gets it and can pass it on.";

    internal string SaysLabel => ApprovalViewModel.Says(Agent, Scrubbed, Truncation);

    internal string QuoteNote => ApprovalViewModel.NoteOn(Scrubbed, Truncation);

    internal string Quoted => ApprovalViewModel.Quote(Reason);

    internal string Client { get; }

    internal string Label { get; }

    internal string Entry { get; }

    internal string Reason { get; }

    internal string Scrubbed { get; }

    internal string Truncation { get; }

    /// <summary>Where an item sits: its group, and its username or site when set.</summary>
    private static string Details(ItemCandidate candidate) => string.Join(" · ",
        new[] { candidate.Group.Length > 0 ? candidate.Group : "top level", candidate.Username, candidate.Url }.Where(part => part.Length > 0));

    /// <summary>The index of <see cref="Picked"/> among the rows, or null while nothing is picked.</summary>
    internal int? PickedIndex => System.Threading.Volatile.Read(ref _picked) is var index and >= 0 ? index : null;

    /// <summary>-1 while nothing is picked.</summary>
    private int _picked = -1;

    private readonly System.Collections.Generic.IReadOnlyList<ItemCandidate> _candidates;

    private readonly bool _offersAlways;

    private readonly string _label;

    /// <summary>
    /// The one name every row answers to, used in the question, the tip and Item.
    /// </summary>
    private readonly string _itemTitle;
}

/// <summary>
/// How an item's password fares in the vault's checks.
/// </summary>
/// <param name="Problems">Empty when the checks found nothing.</param>
internal sealed record ItemSecurity(System.Collections.Generic.IReadOnlyList<PasswordRow> Problems)
{
    /// <summary>True when the checks found no problem.</summary>
    internal bool IsStrong => Problems.Count == 0;

    /// <summary>
    /// The strong-password title while clean; otherwise the first problem
    /// leads.
    /// </summary>
    internal string Title => IsStrong ? Resources.Strings.StrongPassword : Problems[0].Problem;

    /// <summary>A clean item gets the strong-password text; a flagged item explains each problem that has detail.</summary>
    internal string Explanation => IsStrong
        ? Resources.Strings.StrongPasswordExplanation
        : string.Join(" ", Problems.Where(problem => problem.HasDetail).Select(problem => problem.Detail + "."));
}
