/*
 * One record of a comma-separated file as Csv reads it: its fields in order, and the line it
 * starts on, by which it is named in messages (never by what it holds).
 */
namespace Qualelia.Infrastructure;

/// <summary>One record of a CSV file and the line it starts on.</summary>
public sealed class CsvRecord(int line, IReadOnlyList<string> fields)
{
    /// <summary>The line, counted from 1, the record starts on.</summary>
    public int Line { get; } = line;

    public IReadOnlyList<string> Fields { get; } = fields;

    /// <summary>Names the record by its line only, so its values never reach a message.</summary>
    public override string ToString() => $"the row on line {Line}";
}
