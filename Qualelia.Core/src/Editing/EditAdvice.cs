using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualelia.Core.Editing;

/// Why an edit was refused before anything in the safe changed. Kind says how a
/// caller branches; Then is the command to run next.
public sealed record EditRefusal(EditRefusalKind Kind, string Reason)
{
    /// Optional - empty when the refusal suggests nothing to run next.
    public IReadOnlyList<string> Then { get; init; } = Array.Empty<string>();
}

/// What an edit changed. Names and Keys are the variable names and exact
/// Env-Key writes the entry holds; both are empty unless set.
public sealed record EditDone(EditAction Action, EditOutcome Outcome, string Item)
{
    public IReadOnlyList<string> Names { get; init; } = Array.Empty<string>();
    public IReadOnlyList<EnvKeyWrite> Keys { get; init; } = Array.Empty<EnvKeyWrite>();
    /// The name the edit went through. Null when the edit was decided without
    /// asking the vault for one.
    public EntryName? Entry { get; init; }
    /// The entry still stands for another variable.
    public bool SharesPath { get; init; }
    /// The edit created the entry.
    public bool CreatesHome { get; init; }
}

/// What an edit would do, said before it is made.
public sealed record EditPreview(EditAction Action, string Item, IReadOnlyList<string> Changes)
{
    /// The entry moves to the recycle bin rather than being destroyed.
    public bool Recycles { get; init; }
    /// The edit also creates the entry.
    public bool Creates { get; init; }
    /// The entry stands for another variable as well.
    public bool SharesPath { get; init; }
    /// The name the edit went through. Null when the edit was decided without
    /// asking the vault for one.
    public EntryName? Entry { get; init; }
    /// Where the edit's changes would be written.
    public EnvWritePlan? Plan { get; init; }
    /// The tags the edit would leave the entry bearing. Empty unless set.
    public IReadOnlyList<string> Tags { get; init; } = Array.Empty<string>();
    /// The same tags as whole sentences. Empty unless set.
    public IReadOnlyList<string> TagSentences { get; init; } = Array.Empty<string>();

    /// Does this preview describe the same edit as another one? Compares the
    /// action, the item and the changes.
    public bool Shows(EditPreview other) =>
        other is not null &&
        other.Action == Action &&
        string.Equals(other.Item, Item, StringComparison.Ordinal) &&
        other.Changes.SequenceEqual(Changes, StringComparer.Ordinal);
}

/// The outcome of deciding an edit without making it: not allowed, what it
/// would do, or that it would change nothing.
public sealed record EditCheck
{
    public EditRefusal? Refusal { get; init; }
    public EditPreview? Preview { get; init; }
    public EditDone? Unchanged { get; init; }
}

public sealed record EditResult
{
    public EditRefusal? Refusal { get; init; }
    public EditDone? Done { get; init; }
}
