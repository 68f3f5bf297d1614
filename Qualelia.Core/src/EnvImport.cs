/*
 * Turns .env text into a write plan for a project stage. Plan takes a read document whole; PlanText
 * reads pasted text line by line into rows that can be shown, refusing a line that does not read, a
 * name that is no variable and a name given twice, and plans the rest through the store.
 */
namespace Qualelia.Core;

/// <summary>Plans imports of .env text.</summary>
public static class EnvImport
{
    /// <summary>The write of a read document's variables into the stage.</summary>
    public static EnvWritePlan Plan(EnvStore store, string project, string stage, DotEnvDocument document, EntryName? entry) =>
        store.Plan(project, stage, document.Variables, entry);

    /// <summary>Pasted text planned into rows, its notes and the write of its good lines.</summary>
    public static EnvPastePlan PlanText(EnvStore store, string project, string stage, ReadOnlySpan<char> text)
    {
        DotEnv.TryParse(new string(text), out var document);
        var refused = new Dictionary<int, string>();
        var seen = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var line in document.Lines)
        {
            if (line.Problem is { } problem) refused[line.Line] = $"line {line.Line} {problem}";
            else if (!EnvConvention.IsValidKey(line.Key, out var keyProblem)) refused[line.Line] = keyProblem!;
            else if (seen.TryGetValue(line.Key, out var first)) refused[line.Line] = $"{line.Key} is given again (first on line {first})";
            else seen[line.Key] = line.Line;
        }

        var good = document.Lines.Where(line => !refused.ContainsKey(line.Line)).ToList();
        var write = store.Plan(project, stage, [.. good.Select(line => new EnvVariable(line.Key, line.Value))], null);
        var rows = document.Lines.Select(line =>
        {
            if (refused.TryGetValue(line.Line, out var reason))
                return new EnvPasteRow(line.Key, line.Line, EnvPasteChange.Refused, reason);
            var key = write.Keys.FirstOrDefault(key => string.Equals(key.Key, line.Key, StringComparison.Ordinal));
            return key is null
                ? new EnvPasteRow(line.Key, line.Line, EnvPasteChange.Refused, write.Refusal ?? string.Empty)
                : new EnvPasteRow(line.Key, line.Line, key.Change switch
                {
                    EnvWriteChange.New => EnvPasteChange.New,
                    EnvWriteChange.Replaces => EnvPasteChange.Replaces,
                    _ => EnvPasteChange.Unchanged,
                }, string.Empty) { AlsoIn = key.AlsoIn, Entry = key.Entry };
        }).ToList();
        var refusal = write.Refusal ?? (document.Lines.Count == 0 ? "the text holds no KEY=value line" : null);
        return new EnvPastePlan(rows, document.Notes, write, refusal);
    }
}
