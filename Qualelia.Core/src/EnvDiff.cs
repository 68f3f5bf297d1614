/*
 * Compares two named stages of an EnvMatrix and returns one line per disagreement, in the matrix's
 * row order. Compare first resolves both stage names to column indices through IndexOf. For each
 * row it then emits Missing lines, then Unusable lines, then a SameValue line. Shared values are
 * checked only from stage a's side, so a value both stages hold yields one line, not two.
 */
namespace Qualelia.Core;

/// <summary>One line of <see cref="EnvDiff"/>: what two stages disagree about.</summary>
public sealed record EnvDiffLine(string Key, EnvDiffKind Kind, string Profile, string? Detail);

/// <summary>Pairwise comparison of a matrix's stages, which is what the grid's diff pass asks of a job.</summary>
public static class EnvDiff
{
    /// <summary>
    /// What stage <paramref name="a"/> has that stage <paramref name="b"/> does not, what b has that
    /// a does not, what either of them cannot deliver, and what they agree on that an author may not
    /// mean to.
    /// </summary>
    public static IReadOnlyList<EnvDiffLine> Compare(EnvMatrix matrix, string a, string b)
    {
        ArgumentNullException.ThrowIfNull(matrix);
        // Both stages resolve before any row is read, so an unknown name throws without producing
        // partial output.
        int first = IndexOf(matrix, a, nameof(a));
        int second = IndexOf(matrix, b, nameof(b));

        List<EnvDiffLine> lines = [];
        foreach (EnvMatrixRow row in matrix.Rows)
        {
            EnvCell ahead = row.Cells[first], behind = row.Cells[second];

            // Missing is reported for a stage only when the other stage has the key; a key missing
            // from both produces no line.
            if (ahead.State == EnvCellState.Missing && behind.State != EnvCellState.Missing)
                lines.Add(new(row.Key, EnvDiffKind.Missing, a, null));
            if (behind.State == EnvCellState.Missing && ahead.State != EnvCellState.Missing)
                lines.Add(new(row.Key, EnvDiffKind.Missing, b, null));

            // Each unusable cell gets its own line, carrying that cell's profile and problem.
            foreach (EnvCell cell in new[] { ahead, behind })
                if (cell.State == EnvCellState.Unusable)
                    lines.Add(new(row.Key, EnvDiffKind.Unusable, cell.Profile, cell.Problem));

            // A value the first stage shares with the second is reported as redundant.
            if (ahead.State == EnvCellState.Set && ahead.SameValueAs.Contains(b, StringComparer.Ordinal))
                lines.Add(new(row.Key, EnvDiffKind.SameValue, a, b));
        }
        return lines;
    }

    /// <summary>The index of the stage a parameter names; throws when there is none.</summary>
    private static int IndexOf(EnvMatrix matrix, string profile, string parameter)
    {
        // The exception names the caller's parameter, a or b, rather than profile.
        ArgumentNullException.ThrowIfNull(profile, parameter);
        for (int i = 0; i < matrix.Profiles.Count; i++)
            if (string.Equals(matrix.Profiles[i].Name, profile, StringComparison.Ordinal)) return i;
        throw new ArgumentException(
            $"'{matrix.Project}' has no '{profile}' stage", parameter);
    }
}
