/*
 * Exports a file listing only the variable names of one resolved profile. It refuses profiles
 * whose keys come from several items or break the name rules. Run lists the profile once and uses
 * that one listing for every check and for the text. The file is written only when a target path
 * is given; without one, the text is just returned. Failures carry a zero count and empty text,
 * with the reason in Problem.
 */
using System.Collections.ObjectModel;
using System.Text;

namespace Qualelia.Core;

public sealed record EnvReferenceExport(
    EnvReferenceExportOutcome Outcome,
    int Count,
    string Text,
    string Problem,
    VaultOverwrite Overwrite)
{
    /// <summary>
    /// Resolves a profile of the project and writes the names file. The set to
    /// be exported is fixed at the read and the file is written from that same read.
    /// </summary>
    public static EnvReferenceExport Run(Vault vault, string project, string profile, string? targetPath, bool replace)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(profile);
        // NoProject and NoProfile end the export with an empty problem; any other outcome
        // continues to the checks.
        EnvListing listing = EnvResolution.List(vault, project, profile);
        switch (listing.Outcome)
        {
            case EnvOutcome.NoProject:
                return Failed(EnvReferenceExportOutcome.NoProject, "");
            case EnvOutcome.NoProfile:
                return Failed(EnvReferenceExportOutcome.NoProfile, "");
        }
        // The repeated-key check runs first, so it is reported even when the names would also fail
        // the rules.
        string? repeated = RepeatedKey(listing);
        if (repeated is not null)
        {
            return Failed(EnvReferenceExportOutcome.Refused, repeated);
        }
        IReadOnlyList<EnvVariable> names = listing.Variables;
        if (!EnvNameRules.TryCheck(names, out string problem))
        {
            // The problem is prefixed with the quoted project and profile, for example 'web/dev'.
            return Failed(EnvReferenceExportOutcome.Refused, $"'{project}/{profile}' {problem}");
        }
        // The header names ".env.qualelia" when there is no path, otherwise only the target's file
        // name without its directory.
        string text = EnvReferenceFile.Format(project, profile,
            new ReadOnlyCollection<string>([.. names.Select(variable => variable.Key)]),
            targetPath is null ? ".env.qualelia" : Path.GetFileName(targetPath));
        if (targetPath is not null)
        {
            // A clash with the vault file is checked before any write and is returned as OverVault
            // along with its kind.
            VaultOverwrite conflict = VaultOverwriteRule.Check(vault.Path, targetPath);
            if (conflict != VaultOverwrite.None)
            {
                return new EnvReferenceExport(EnvReferenceExportOutcome.OverVault, 0, "", "", conflict);
            }
            // Whether an existing file may be replaced depends on the replace flag passed through
            // here.
            if (!DotEnvFile.TryWrite(targetPath, Encoding.UTF8.GetBytes(text), replace, out string writeProblem))
            {
                return Failed(EnvReferenceExportOutcome.Unwritable, writeProblem);
            }
        }
        return new EnvReferenceExport(EnvReferenceExportOutcome.Written, names.Count, text, "", VaultOverwrite.None);
    }

    /// <summary>
    /// The first key carried by more than one item, with those items, or null.
    /// A profile with a repeated key is refused before anything is written.
    /// </summary>
    public static string? RepeatedKey(EnvListing listing)
    {
        ArgumentNullException.ThrowIfNull(listing);
        // GroupBy keeps first-appearance order, so the key reported is the earliest repeating one.
        var repeated = listing.Sources.GroupBy(source => source.Key, StringComparer.Ordinal)
            .FirstOrDefault(key => key.Count() > 1);
        if (repeated is null)
        {
            return null;
        }
        string members = string.Join(", ", repeated.Select(source =>
            Qualelia.Core.Approval.ApprovalPrompt.Shown(source.Entry)));
        // The key is passed through EntryNameSanitizer with a limit of 128 before it goes into the
        // message.
        return EntryNameSanitizer.Sanitize(repeated.Key, EntryNameSanitizer.MaximumLength).Text
            + " is on more than one item (" + members + ")";
    }

    private static EnvReferenceExport Failed(EnvReferenceExportOutcome outcome, string problem) =>
        new(outcome, 0, "", problem, VaultOverwrite.None);
}
