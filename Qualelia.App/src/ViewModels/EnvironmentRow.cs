/*
 * Turns one EntryEnvironment and the entry's tag chips into an immutable display row, with every
 * value computed once in the constructor.
 */
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>
/// One environment the entry defines: <c>project · environment</c>, with the project's tag chip
/// when one matches, and the approval setting in words.
/// </summary>
internal sealed class EnvironmentRow
{
    /// <summary>Builds the row from the environment and the entry's tag chips.</summary>
    internal EnvironmentRow(EntryEnvironment environment, IEnumerable<EntryTagChip> tags)
    {
        ArgumentNullException.ThrowIfNull(environment);
        ArgumentNullException.ThrowIfNull(tags);

        // Joined first and then sanitised to at most 128 characters, so the chip match below
        // compares against the sanitised text.
        Label = EntryNameSanitizer.Sanitize(environment.Project + " · " + environment.Environment, EntryNameSanitizer.MaximumLength).Text;
        // Only a project chip whose Display equals the label exactly is taken, the first if
        // several match. If none does, Tag stays null.
        Tag = tags.FirstOrDefault(chip => chip.IsProject && chip.Display == Label);

        // An unset setting counts as not requiring approval, yet its Status stays empty rather
        // than reading "set".
        RequiresApproval = environment.ApprovalRequired is true;
        Status = environment.ApprovalRequired switch
        {
            true => "approval required",
            false => "set",
            null => string.Empty,
        };
    }

    /// <summary>The project's name and the environment's name, sanitised once on the way in: bound, so never left raw.</summary>
    internal string Label { get; }

    /// <summary>The project's chip when its name matches the label, null otherwise.</summary>
    internal EntryTagChip? Tag { get; }

    internal bool HasTag => Tag is not null;

    /// <summary>Whether the environment requires approval.</summary>
    internal bool RequiresApproval { get; }

    internal string Status { get; }

    /// <remarks>
    /// The label, then the setting when there is one.
    /// </remarks>
    public override string ToString()
    {
        // Reads "web · prod, approval required" when a setting exists, and just "web · prod" when
        // Status is empty.
        return Status.Length is 0 ? Label : $"{Label}, {Status}";
    }
}
