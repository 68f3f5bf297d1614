/*
 * Keeps the sort order and column widths of the entries, trash and log tables and turns them to
 * and from two settings strings. Each TableState gives its own text. SortsText joins those texts
 * with commas and WidthsText joins them with semicolons. Read splits the strings apart again by
 * each table's id and a colon, then passes each table its part through Restore. A table with no
 * stored part, or with any unusable width, gets null.
 */
using System.Globalization;
using Qualelia.App.Resources;

namespace Qualelia.App.ViewModels;

/// <summary>The three tables an owned window keeps its own order and widths for.</summary>
internal sealed class TableStates
{
    /// <summary>
    /// Column keys; Title is used by both the entries and trash tables, so one key can name a
    /// column in more than one table.
    /// </summary>
    internal const string Title = "title";
    internal const string Username = "username";
    internal const string Url = "url";
    internal const string LastUsed = "last-used";
    internal const string Modified = "modified";
    internal const string DeletedFrom = "deleted-from";
    internal const string Deleted = "deleted";
    internal const string Time = "time";
    internal const string Actor = "actor";
    internal const string Action = "action";
    internal const string Secrets = "secrets";
    internal const string Where = "where";
    internal const string Result = "result";

    internal TableState Items { get; } = NewItems();
    internal TableState Trash { get; } = NewTrash();
    internal TableState Log { get; } = NewLog();
    internal LabelColumn ItemLabels { get; } = new();

    /// <summary>The columns of the entries table, in their default order.</summary>
    internal static readonly IReadOnlyList<TableColumn> ItemColumns =
    [
        new TableColumn(Title, static () => global::Qualelia.App.Resources.Strings.Title, 1, true, 0, false),
        new TableColumn(Username, static () => global::Qualelia.App.Resources.Strings.Username, 1, true, 0, false),
        new TableColumn(Url, static () => global::Qualelia.App.Resources.Strings.URL, 1, true, 0, false),
        new TableColumn(LastUsed, static () => global::Qualelia.App.Resources.Strings.LastUsed, 1, true, 0, true),
        new TableColumn(Modified, static () => global::Qualelia.App.Resources.Strings.DateModified, 1, true, 0, true),
    ];

    internal static readonly IReadOnlyList<TableColumn> TrashColumns =
    [
        new TableColumn(Title, static () => global::Qualelia.App.Resources.Strings.Title, 1, true, 0, false),
        new TableColumn(DeletedFrom, static () => global::Qualelia.App.Resources.Strings.DeletedFrom, 1, true, 0, false),
        new TableColumn(Deleted, static () => global::Qualelia.App.Resources.Strings.Deleted, 1, true, 0, true),
    ];

    internal static readonly IReadOnlyList<TableColumn> LogColumns =
    [
        new TableColumn(Time, static () => global::Qualelia.App.Resources.Strings.Time, 84, false, 84, true),
        new TableColumn(Actor, static () => global::Qualelia.App.Resources.Strings.Actor, 110, false, 56, false),
        new TableColumn(Action, static () => global::Qualelia.App.Resources.Strings.Action, 100, false, 56, false),
        new TableColumn(Secrets, static () => global::Qualelia.App.Resources.Strings.Values, 1.2, true, 64, false),
        new TableColumn(Where, static () => global::Qualelia.App.Resources.Strings.Where, 1, true, 56, false),
        new TableColumn(Result, static () => global::Qualelia.App.Resources.Strings.Result, .8, true, 120, false),
    ];

    /// <summary>
    /// Each call builds a fresh TableState, so every TableStates instance owns separate state for
    /// its three tables.
    /// </summary>
    internal static TableState NewItems()
    {
        return new TableState("items", ItemColumns, new TableOrder(Modified, true, false));
    }

    internal static TableState NewTrash()
    {
        return new TableState("trash", TrashColumns, new TableOrder(Deleted, true, false));
    }

    internal static TableState NewLog()
    {
        return new TableState("log", LogColumns, new TableOrder(Time, true, true));
    }

    /// <summary>
    /// A table whose text is null is left out, and if all three are null the result is null rather
    /// than an empty string.
    /// </summary>
    internal string SortsText { get { return Joined(',', from table in All select table.SortText); } }
    /// <summary>
    /// Tables are separated by semicolons here because Numbers splits one table's widths on commas.
    /// </summary>
    internal string WidthsText { get { return Joined(';', from table in All select table.WidthsText); } }

    /// <summary>
    /// This order is only used for writing; Read finds each table by its prefix, so the stored
    /// order does not matter when reading.
    /// </summary>
    private IEnumerable<TableState> All { get { return [Items, Trash, Log]; } }

    /// <summary>Folds the stored order and widths back in, dropping widths that are out of range.</summary>
    internal void Read(string? sorts, string? widths)
    {
        foreach (TableState table in All)
        {
            // Sorts and widths are looked up separately, so a table can get one back without the
            // other.
            table.Restore(Part(sorts, ',', table.Id), Numbers(Part(widths, ';', table.Id)));
        }
    }

    private static string? Joined(char separator, IEnumerable<string?> parts)
    {
        string joined = string.Join(separator, parts.OfType<string>());
        return joined.Length > 0 ? joined : null;
    }

    /// <summary>
    /// Returns the text after the first piece that starts with the id and a colon, or null when
    /// nothing matches; for example Part("items:a;log:b", ';', "log") gives "b". The colon keeps
    /// "items" from matching a piece whose id only starts with "items".
    /// </summary>
    private static string? Part(string? text, char separator, string id)
    {
        string prefix = id + ":";
        if (text is null)
        {
            return null;
        }
        string? match = text.Split(separator).FirstOrDefault(part => part.StartsWith(prefix, StringComparison.Ordinal));
        return match?[prefix.Length..];
    }

    private static double[]? Numbers(string? text)
    {
        if (text is null)
        {
            return null;
        }
        string[] parts = text.Split(',');
        double[] widths = new double[parts.Length];
        for (int index = 0; index < parts.Length; index++)
        {
            // NumberStyles.None allows only digits, so signs, spaces and decimals fail. One bad
            // entry, or one outside 1 to 100000, rejects the whole list: "120,80" gives [120, 80],
            // but "120,0" or an empty string gives null.
            if (!int.TryParse(parts[index], NumberStyles.None, CultureInfo.InvariantCulture, out int width) || width is <= 0 or > 100000)
            {
                return null;
            }
            widths[index] = width;
        }
        return widths;
    }
}
