/*
 * What a desktop shows before an import runs: one ExportRow per entry, with where it would land,
 * how it collides and the decision kept for it, and ExportLoss values for what cannot be kept. An
 * ExportPlan gathers these with the target and any refusal, and is built only inside the assembly
 * through its internal constructor. Decisions keys the choice of every colliding row by its Index,
 * so those indexes must be distinct or ToDictionary throws. SameAs compares two plans field by
 * field: strings ordinally, and rows and losses in order by record equality.
 */
namespace Qualelia.Core.Import;

/// <summary>
/// One entry of an export awaiting a decision about it.
/// </summary>
/// <param name="Index">The entry's place among the export's items.</param>
/// <param name="Item">What the export calls the entry.</param>
/// <param name="Lands">Where it would land, <c>null</c> where it would not.</param>
/// <param name="Collision">How much what it would land on is there already.</param>
/// <param name="Decision">Which of it to keep.</param>
/// <param name="Note">Anything that happens to the entry instead of nothing.</param>
public sealed record ExportRow(
    int Index,
    string Item,
    EntryName? Lands,
    ExportCollision Collision,
    CollisionDecision Decision,
    string Note);

/// <summary>
/// Something an export carries that qualelia cannot keep.
/// </summary>
/// <param name="Index">The entry that had it.</param>
/// <param name="Item">The entry's title.</param>
/// <param name="Part">Which thing of it was not kept.</param>
/// <param name="Reason">Why it was not kept.</param>
public sealed record ExportLoss(int Index, string Item, string Part, string Reason);

/// <summary>
/// What a desktop shows of an export at the moment the user may turn parts of it off.
/// </summary>
public sealed class ExportPlan
{
    /// <summary>
    /// The lists are kept as passed, so their order is the order that Rows, Losses and Projects
    /// show and that SameAs compares.
    /// </summary>
    internal ExportPlan(string into, IReadOnlyList<ExportRow> rows, IReadOnlyList<ExportLoss> losses, IReadOnlyList<string> projects, string? refusal)
    {
        Into = into;
        Rows = rows;
        Losses = losses;
        Projects = projects;
        Refusal = refusal;
    }

    /// <summary>
    /// Where the export would be added, <c>null</c> when there is nowhere to add it to.
    /// </summary>
    public string? Into { get; }

    /// <summary>
    /// The export's entries.
    /// </summary>
    public IReadOnlyList<ExportRow> Rows { get; }

    /// <summary>
    /// What the export carries that qualelia cannot keep.
    /// </summary>
    public IReadOnlyList<ExportLoss> Losses { get; }

    /// <summary>
    /// Compared in order and case-sensitively by SameAs.
    /// </summary>
    public IReadOnlyList<string> Projects { get; }

    /// <summary>
    /// Why the export cannot be added at all, <c>null</c> when it can.
    /// </summary>
    public string? Refusal { get; }

    /// <summary>
    /// How many of <see cref="Rows"/> land somewhere.
    /// </summary>
    public int Landing => Rows.Count(row => row.Lands is not null);

    /// <summary>
    /// The decision of each row that collides, by its index.
    /// </summary>
    internal IReadOnlyDictionary<int, CollisionDecision> Decisions
        => Rows.Where(row => row.Collision != ExportCollision.None).ToDictionary(row => row.Index, row => row.Decision);

    /// <summary>
    /// Whether <paramref name="other"/> is the same import: the same target, refusal, rows, losses and
    /// projects.
    /// </summary>
    internal bool SameAs(ExportPlan other)
        => string.Equals(Into, other.Into, StringComparison.Ordinal)
            && string.Equals(Refusal, other.Refusal, StringComparison.Ordinal)
            && Rows.SequenceEqual(other.Rows)
            && Losses.SequenceEqual(other.Losses)
            && Projects.SequenceEqual(other.Projects, StringComparer.Ordinal);
}
