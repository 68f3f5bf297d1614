/*
 * Records a calling agent's self-described name, version and label for the audit log. Of sends
 * each value through Clean, which runs EntryNameSanitizer.Sanitize with a 64-character bound and
 * keeps only its Text. The positional constructor skips that step, so records built with it
 * directly hold their values exactly as given.
 */
using System.Text.Json;

namespace Qualelia.Core.Audit;

/// <summary>
/// The assistant on the far end of the socket, as it describes itself: its name, version and
/// label, each recorded for the audit log after cleaning for display.
/// </summary>
/// <remarks>
/// These fields are the agent's own voluntary claim. They are recorded, but nothing in this module
/// ever trusts them to decide anything.
/// </remarks>
public sealed record AuditClient(string? Name, string? Version, string? Label)
{
    /// <summary>The longest text kept for each recorded field.</summary>
    public const int MaximumTextLength = 64;

    /// <summary>
    /// One shared instance with every field null, for when the agent described nothing; it needs no
    /// cleaning, since Clean returns null for null anyway.
    /// </summary>
    public static AuditClient Unknown { get; } = new(null, null, null);

    /// <param name="name">The agent's own name for itself, as recorded — may be <see langword="null"/>.</param>
    /// <param name="version">The agent's own version, as recorded — may be <see langword="null"/>.</param>
    /// <param name="label">The attested human label, when one was available — may be <see langword="null"/>.</param>
    /// <returns>The recorded client, each field cleaned through the entry-name sanitizer and bounded in length.</returns>
    /// <remarks>
    /// The name and version ride the wire as the agent's own claim — chosen, so not attested — and a
    /// display surface must treat them as untrusted text: they are sanitized and truncated to a
    /// short bounded length here, so nothing downstream has to remember to sanitize what it just
    /// wrote to a log.
    /// </remarks>
    public static AuditClient Of(string? name, string? version, string? label) =>
        new(Clean(name), Clean(version), Clean(label));

    /// <summary>
    /// Null stays null, so a missing claim stays distinct from a supplied one. Unlike the caller
    /// record's cleaner, this one does not fold line endings and keeps an empty result instead of
    /// turning it into null.
    /// </summary>
    private static string? Clean(string? value) =>
        value is null ? null : EntryNameSanitizer.Sanitize(value, MaximumTextLength).Text;
}
