/*
 * Flattens listed entries into wire rows whose properties read through to the wrapped ListedEntry
 * on each access. Of wraps the entries lazily, so the rows are rebuilt every time the sequence is
 * enumerated.
 */
namespace Qualelia.Core.Ipc;

/// <summary>
/// One listed entry carried over the wire, flat so the JSON does not depend
/// on the domain record's shape.
/// </summary>
internal sealed class NameRow
{
    private readonly ListedEntry entry;

    public NameRow(ListedEntry entry)
    {
        this.entry = entry;
    }

    public string Group => entry.Name.GroupPath;
    public string Title => entry.Name.Title;
    public IReadOnlyList<string> Fields => entry.Fields;
    public IReadOnlyList<string> Tags => entry.Tags;

    public static IEnumerable<NameRow> Of(IEnumerable<ListedEntry> entries)
        => entries.Select(entry => new NameRow(entry));
}
