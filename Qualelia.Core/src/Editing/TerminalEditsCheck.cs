/*
 * Sentence-building helpers shared by the checks. Written describes one value an edit would write,
 * Planting turns those values into sentences about the KeePass placeholders they hold, and small
 * factories wrap previews, refusals and results. Names, paths and proposed values pass through the
 * sanitizer before they appear in any sentence. Joined lists names as "a, b and c", and Count says
 * "1 problem" but "0 problems" or "3 problems".
 */
using Qualelia.Core.Approval;

namespace Qualelia.Core.Editing;

public static partial class TerminalEdits
{
    /// <summary>
    /// One written value: what the preview calls it, the text itself, and the field it lands in.
    /// </summary>
    private sealed record Written(string Subject, string? Text, string Field)
    {
        /// <summary>What the value would be filled in from, as the sentence names it.</summary>
        internal string Item { get; init; } = "this item";

        /// <summary>Whether the sentence is about values rather than value, so the verb agrees.</summary>
        internal bool Plural { get; init; }

        /// <summary>The refusal, as a sentence.</summary>
        internal string RefusedBy(PlaceholderRefusal refusal) => Plural
            ? $"{Subject} hold {refusal.Placeholder}, which {refusal.Ending}, so they are refused"
                + " wherever they would leave."
            : $"{Subject} holds {refusal.Placeholder}, which {refusal.Ending}, so it is refused"
                + " wherever it would leave.";

        /// <summary>The fills, as a sentence, with the names that will be filled in.</summary>
        internal string Fills(List<string> placeholders) => Plural
            ? $"{Subject} fill in {Joined(placeholders)} from {Item} when they leave."
            : $"{Subject} fills in {Joined(placeholders)} from {Item} when it leaves.";

        /// <summary>
        /// Interpolating a Written gives only its subject, never its text.
        /// </summary>
        public override string ToString() => Subject;
    }

    /// <summary>
    /// Which of <paramref name="written"/>'s values the vault will fill in at the use, naming
    /// them, and which not at all because they hold the syntax itself wrongly: so the preview says
    /// what will run rather than letting the syntax fail obscurely in use. The inputs a written value
    /// may name are loaded at most once, however many values refer to them.
    /// </summary>
    private static List<string> Planting(List<Written> written, Func<List<string>> held)
    {
        var says = new List<string>();
        // This stays null until the first value that holds placeholder syntax, so held is called
        // at most once, and not at all when no value holds any. For example, with three values of
        // which two hold placeholders, held runs once.
        List<string>? inputs = null;
        foreach (var value in written)
        {
            var text = value.Text;
            // A null text, where nothing was sent for that field, adds no sentence. So does a text
            // without placeholder syntax.
            if (text is null || !KeePassPlaceholders.Holds(text))
            {
                continue;
            }
            // Each value is read against the shared inputs and the field it lands in.
            var planted = KeePassPlaceholders.Planted(text, inputs ??= held(), value.Field);
            // A refusal wins over any fills in the same value. A value whose placeholders fill
            // nothing adds no sentence.
            if (planted.Refused is { } refusal)
            {
                says.Add(value.RefusedBy(refusal));
            }
            else if (planted.Fills.Count > 0)
            {
                says.Add(value.Fills(planted.Fills.ToList()));
            }
        }
        return says;
    }

    /// <summary>The names a written value may be filled from: what the item holds and the fields the edit is writing.</summary>
    private static List<string> Held(Vault vault, EntryName item, IEnumerable<string> written)
    {
        var held = new List<string>();
        // An item the vault does not find yields no fields instead of failing. A value written to
        // a new item can then only name fields the edit itself writes.
        held.AddRange((vault.Fields(item) ?? []).Select(field => field.Name));
        // Names are appended without removing duplicates, so a field that is both held and written
        // appears twice.
        held.AddRange(written);
        return held;
    }

    /// <summary>The plan the check holds: its preview, shown.</summary>
    private static EditCheck Ready(EditPreview preview) => new() { Preview = preview };

    /// <summary>The plan the check holds: this refusal.</summary>
    private static EditCheck Refused(EditRefusalKind kind, string reason) =>
        new() { Refusal = new EditRefusal(kind, reason) };

    /// <summary>The answer to the asker: this refusal.</summary>
    private static EditResult Refuse(EditRefusalKind kind, string reason) =>
        new() { Refusal = new EditRefusal(kind, reason) };

    /// <summary>The answer to the asker: this much done.</summary>
    private static EditResult Done(EditDone done) => new() { Done = done };

    /// <summary>One path, shown to the person rather than trusted as it came.</summary>
    private static string Shown(string path) => EntryNameSanitizer.SanitizePath(path, 16, EntryNameSanitizer.MaximumLength).Text;

    /// <summary>One variable name, shown to the person rather than trusted as it came.</summary>
    private static string Name(string name) => EntryNameSanitizer.Sanitize(name, EntryNameSanitizer.MaximumLength).Text;

    /// <summary>A proposed value, shown to the person rather than trusted as it came.</summary>
    private static string Prose(string text) =>
        EntryNameSanitizer.SanitizeProse(text, _proseLength).Text;

    /// <summary>Names, listed in the one prose shape every sentence uses.</summary>
    private static string Joined(List<string> names) => names.Count switch
    {
        0 => string.Empty,
        1 => names[0],
        _ => string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1],
    };

    /// <summary>How many of a thing, said the same way everywhere.</summary>
    private static string Count(int n, string noun) =>
        n == 1 ? $"1 {noun}" : FormattableString.Invariant($"{n} {noun}s");
}
