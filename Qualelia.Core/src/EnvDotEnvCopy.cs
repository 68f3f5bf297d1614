/*
 * Format runs its refusal checks in a fixed order: a missing project or stage, keys that repeat
 * under different case, a custom field named like a standard one, broken references, and then a
 * failure to write the dotenv text. The first check that fails wins. Only when all of them pass
 * does the lowered text get copied into a SecretBuffer that the returned instance owns until
 * Dispose. AsksFirst stands apart: callers consult it before prompting, and it only reads a
 * snapshot.
 */
namespace Qualelia.Core;

// Formats `eject --dotenv` output: per-stage checks then catch-all, then the same conversion rules
// as eject and pull-all. Release policy belongs to callers; this class performs no clipboard or IO.
public sealed class EnvDotEnvCopy : IDisposable
{
    /// <summary>
    /// Construction goes only through Format and Refused, so either Text is set and Refusal is
    /// null, or Text is null with a zero count, no notes and a message.
    /// </summary>
    private EnvDotEnvCopy(EnvOutcome outcome, SecretBuffer? text, int count,
        IReadOnlyList<DotEnvWriteNote> notes, string? refusal)
    {
        Outcome = outcome;
        Text = text;
        Count = count;
        Notes = notes;
        Refusal = refusal;
    }

    public EnvOutcome Outcome { get; }

    // Lowered `.env` text; callers dispose after transferring it to protected handling.
    public SecretBuffer? Text { get; }

    // Returned variables after all defined rules, including same-value siblings.
    public int Count { get; }

    // Secret-free conversion notes; callers may say a protected value was involved without naming it.
    public IReadOnlyList<DotEnvWriteNote> Notes { get; }

    /// <summary>
    /// This is null on success. A refused copy still carries the listing's Outcome, so refusals
    /// after the lookup report Resolved.
    /// </summary>
    public string? Refusal { get; }

    // Pure read guard used before prompting. Missing or empty effective stages ask because a
    // concurrent insert can define them before listing, after the caller's precheck.
    public static bool AsksFirst(Vault vault, string project, string stage)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(stage);
        // A protected stage name always asks, even if the stage is empty. Otherwise the code asks
        // when any member needs live approval, and the member diagnostics are discarded.
        return EnvProfileNames.IsProtected(stage)
            || EnvResolution.Members(vault.ReadEnvSnapshot(), project, stage, out _)
                .Any(member => EnvResolution.RequiresLiveApproval(member.Entry));
    }

    public static EnvDotEnvCopy Format(Vault vault, string project, string stage, TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(stage);
        ArgumentNullException.ThrowIfNull(clock);

        // Failed references must refuse the request rather than decrypt or disclose a partial local layer.
        var listing = EnvResolution.ListFilled(vault, project, stage, clock,
            out var problems);
        // NoProject gets the project message, and every other non-Resolved outcome is reported as a
        // missing stage.
        if (listing.Outcome != EnvOutcome.Resolved)
            return Refused(listing.Outcome, listing.Outcome == EnvOutcome.NoProject
                ? $"there is no environment '{project}'" : $"'{project}' has no '{stage}' stage");

        // Two keys that differ only by case would write the same name twice to the child. Either
        // value may be stale by eject time, so this stops before conversion.
        var aliases = EnvReferenceExport.RepeatedKey(listing);
        if (aliases is not null) return Refused(listing.Outcome, aliases);

        // A custom field named like a standard one is never released; refuse the lowering.
        var shadowed = listing.Sources.FirstOrDefault(EnvResolution.IsNamedLikeStandard);
        if (shadowed is not null)
            return Refused(listing.Outcome,
                $"{EntryNameSanitizer.Sanitize(shadowed.Key).Text} is a custom field named like a standard one, which qualelia never releases " +
                $"({Approval.ApprovalPrompt.Shown(shadowed.Entry)})");

        // Refuse the whole copy on an unlinkable value rather than dropping the key and leaving the
        // snippet silently incomplete.
        if (problems.Count > 0)
            return Refused(listing.Outcome, string.Join("; ", problems.Select(problem =>
                $"{EntryNameSanitizer.Sanitize(problem.Key).Text} {problem.Reason}")));

        // The writer's reason is prefixed with project/stage, so an error such as an unwritable
        // name points at its source.
        if (!DotEnvWriter.TryFormat(listing.Variables, out var text, out var reason))
            return Refused(listing.Outcome, $"'{project}/{stage}' {reason}");

        // The lowered text moves into a buffer that the returned copy owns and disposes.
        var buffer = new SecretBuffer();
        buffer.Append(text.Text.AsSpan());
        // Count comes from the listed variables, not from the lines in the text.
        return new EnvDotEnvCopy(listing.Outcome, buffer, listing.Variables.Count, text.Notes, null);
    }

    /// <summary>
    /// A refused copy holds no buffer, so disposing it does nothing.
    /// </summary>
    public void Dispose() => Text?.Dispose();

    private static EnvDotEnvCopy Refused(EnvOutcome outcome, string refusal) =>
        new(outcome, null, 0, Array.Empty<DotEnvWriteNote>(), refusal);
}
