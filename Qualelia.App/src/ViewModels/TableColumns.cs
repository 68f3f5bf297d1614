/*
 * Orders table rows and tracks each table's chosen sort and column widths. Sorted pairs each row
 * with a SortValue for the ordering column and ranks by it, with a caller-given tie comparison.
 * TableState picks which TableOrder is in force: it flips on repeated presses, and it falls back
 * to the table's own order when nothing is chosen or the chosen column is hidden. Divider drags
 * move width between a column and the next showing one. Both choices can be written as text and
 * read back with Restore, and OrderChanged and WidthsChanged fire after each change.
 */
using System.Globalization;
using TableWidths = System.Collections.Generic.IReadOnlyList<double>;

namespace Qualelia.App.ViewModels;

internal sealed record SortChoice(string Column, string Name, string Spoken, string Arrow);

/// <summary>
/// Compare uses the text when both sides have it, and the time otherwise.
/// </summary>
internal readonly record struct SortValue(string? Text, long? Time = null)
{
    /// <summary>
    /// Blank values sort after every filled one in either direction, because Compare settles them
    /// before it applies the direction.
    /// </summary>
    internal bool IsBlank => string.IsNullOrEmpty(Text) && Time is null;

    internal static SortValue At(long? time) => new(null, time);
}

internal static class TableSorting
{
    /// <summary>
    /// Case is ignored, and NumericOrdering ranks runs of digits by value, so "item 9" comes before
    /// "item 10".
    /// </summary>
    internal static int CompareText(string left, string right)
        => CultureInfo.CurrentCulture.CompareInfo.Compare(left, right,
            CompareOptions.IgnoreCase | CompareOptions.NumericOrdering);

    // Binds sort(column, direction) to the worth read off each row of its kind.
    internal static IEnumerable<T> Sorted<T>(IEnumerable<T> rows, TableOrder? order,
        Func<T, string, SortValue> value, Comparison<T> tie)
    {
        // With no order, or one that keeps rows as they arrive, the input is returned untouched.
        if (order is not { AsRowsArrive: false } by) return rows;
        // Each row's key is read once, not inside every comparison.
        return rows.Select(row => (row, key: value(row, by.Column)))
            .Order(Comparer<(T row, SortValue key)>.Create(
                (left, right) =>
                {
                    int compared = Compare(left.key, right.key, by.Descending);
                    // Equal keys, two blanks included, fall to tie; Order is stable, so rows that
                    // tie reports as equal keep their input order.
                    return compared != 0 ? compared : tie(left.row, right.row);
                }))
            .Select(sorted => sorted.row);
    }

    private static int Compare(SortValue left, SortValue right, bool descending)
    {
        if (left.IsBlank || right.IsBlank)
            return left.IsBlank.CompareTo(right.IsBlank);
        int ascending = left.Text is string text && right.Text is string other
            ? CompareText(text, other)
            : Nullable.Compare(left.Time, right.Time);
        return descending ? -ascending : ascending;
    }
}

// Names a column, in the words a reader of the screen sees.
internal sealed record TableColumn(string Key, Func<string> Says,
    double Width = 1, bool IsShare = true, double Least = 0, bool IsTime = false)
{
    /// <summary>
    /// Says is called on every read, so the name follows the current wording.
    /// </summary>
    internal string Name => Says();
}

internal readonly record struct TableOrder(string Column, bool Descending, bool AsRowsArrive = false);

// A tables key to its order and its widths.
internal sealed class TableState(string id, IReadOnlyList<TableColumn> columns, TableOrder? ownOrder)
{
    private readonly HashSet<string> _dropped = new(StringComparer.Ordinal);
    private TableOrder? _chosen;

    internal string Id { get; } = id;
    internal IReadOnlyList<TableColumn> Columns { get; } = columns;

    /// <summary>
    /// A chosen order is kept while its column is hidden, but it applies again only once Show
    /// brings the column back.
    /// </summary>
    internal TableOrder? Order => _chosen is { } chosen && !_dropped.Contains(chosen.Column)
        ? chosen : ownOrder;
    internal TableWidths? Widths { get; private set; }

    internal bool IsOwnWay => _chosen is null && Widths is null;
    // Only what the person chose is saved.
    internal string? SortText
        => _chosen is { } chosen
            ? $"{Id}:{chosen.Column}:{(chosen.Descending ? "desc" : "asc")}"
            : null;
    /// <summary>
    /// Each width is rounded and kept at least 1, so 120.4 becomes 120 and 0.3 becomes 1.
    /// </summary>
    internal string? WidthsText => Widths is { } widths
        ? Id + ":" + string.Join(',',
            widths.Select(width => Math.Max(1, Math.Round(width)).ToString(CultureInfo.InvariantCulture)))
        : null;

    internal event Action? OrderChanged;
    internal event Action? WidthsChanged;

    // Pressing a column again turns it round.
    internal void Press(string column)
    {
        // The column already in force, even by default, just flips. A newly pressed column starts
        // descending only if it holds times.
        TableOrder by = Order is { } order && order.Column == column
            ? new TableOrder(column, !order.Descending)
            : new TableOrder(column, Column(column).IsTime);
        // Matching the table's own order counts as no choice, so SortText stays null and nothing
        // is saved.
        _chosen = by == ownOrder ? null : by;
        OrderChanged?.Invoke();
    }

    internal string HeadName(string column)
    {
        TableColumn by = Column(column);
        return Order is { } order && order.Column == column
            ? $"{by.Name}, sorted {Direction(by, order.Descending)}"
            : $"{by.Name}, not sorted";
    }

    internal void Show(string column, bool shows)
    {
        TableOrder? was = Order;
        if (shows) _dropped.Remove(column);
        else _dropped.Add(column);
        // Listeners hear only when hiding or showing changes the order in force.
        if (was != Order) OrderChanged?.Invoke();
    }

    // How far a dividers own column can travel, each way.
    internal (double at, double back, double on) Reach(string column, TableWidths drawn)
    {
        // Returns the current width, the least and the most. The column may shrink to its Least,
        // or stay put if it is already below it, and may grow by what the next column has above
        // its own Least. For example, at 100 with Least 40, beside 80 with Least 50, the result is
        // (100, 40, 130).
        int at = IndexOf(column);
        int next = NextShowing(at, drawn);
        // NextShowing gives 0 when no later column is drawn, which also means the divider cannot
        // move.
        return next == 0
            ? (drawn[at], drawn[at], drawn[at])
            : (drawn[at], Math.Min(columns[at].Least, drawn[at]),
                drawn[at] + Math.Max(0, drawn[next] - columns[next].Least));
    }

    internal void Resize(string column, double by, TableWidths drawn)
    {
        int at = IndexOf(column);
        int next = NextShowing(at, drawn);
        if (next == 0 || drawn[at] <= 0) return;
        var (_, back, on) = Reach(column, drawn);
        // A drag of 50 in that example is cut to 30, and the next column loses exactly what this
        // one gains.
        double moved = Math.Clamp(by, back - drawn[at], on - drawn[at]);
        // With no saved widths, a drag that moves nothing leaves the table on its own widths.
        if (moved == 0 && Widths is null) return;
        double[] made = Scaled(drawn);
        made[at] = drawn[at] + moved;
        made[next] = drawn[next] - moved;
        Widths = made;
        WidthsChanged?.Invoke();
    }

    internal void Reset()
    {
        _chosen = null;
        Widths = null;
        OrderChanged?.Invoke();
        WidthsChanged?.Invoke();
    }

    /// <summary>
    /// Accepts only two colon-separated parts: a known column key, then asc or desc. Anything else
    /// keeps the current choice. Widths are taken only when there is one per column.
    /// </summary>
    internal void Restore(string? sort, TableWidths? widths)
    {
        string[]? parts = sort?.Split(':');
        if (parts is [var column, var direction] && direction is "asc" or "desc"
            && Columns.Any(known => known.Key == column))
        {
            var chosen = new TableOrder(column, direction == "desc");
            _chosen = chosen == ownOrder ? null : chosen;
        }
        if (widths?.Count == Columns.Count) Widths = widths;
    }

    private static string Direction(TableColumn column, bool descending) => column.IsTime
        ? descending ? "newest first" : "oldest first"
        : descending ? "descending" : "ascending";

    private TableColumn Column(string key) => Columns[IndexOf(key)];
    private int NextShowing(int column, TableWidths drawn)
        => Enumerable.Range(column + 1, Columns.Count - column - 1)
            .FirstOrDefault(index => drawn[index] > 0);

    private int IndexOf(string key)
    {
        for (int index = 0; index < Columns.Count; index++)
            if (Columns[index].Key == key) return index;
        throw new ArgumentOutOfRangeException(nameof(key), key, "Not a column of this table.");
    }

    /// <summary>
    /// Gives hidden columns, drawn at 0, a width in drawn units. With saved widths, perShare is the
    /// drawn-to-saved ratio over the showing columns. Otherwise it is drawn width per Width weight
    /// over the showing share columns, so shares drawn at 300 and 100 with weights 3 and 1 give
    /// 100. A hidden column of weight 2 then gets 200.
    /// </summary>
    private double[] Scaled(TableWidths drawn)
    {
        var showing = Enumerable.Range(0, Columns.Count).Where(index => drawn[index] > 0).ToList();
        var shares = showing.Where(index => Columns[index].IsShare).ToList();
        TableWidths? kept = Widths;
        double perShare = kept is not null
            ? showing.Sum(index => drawn[index]) / Math.Max(double.Epsilon, showing.Sum(index => kept[index]))
            : shares.Sum(index => drawn[index]) / Math.Max(double.Epsilon,
                shares.Sum(index => Columns[index].Width));
        return [.. Enumerable.Range(0, Columns.Count)
            .Select(index => drawn[index] > 0 ? drawn[index]
                : (Widths?[index] ?? Columns[index].Width) * perShare)];
    }
}
