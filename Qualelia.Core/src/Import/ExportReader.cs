/*
 * The shapes every reader produces: ExportContents pairs the items with the omissions that belong
 * to the file as a whole, and each ExportItem holds one entry with its own omissions. Only Title
 * must be set, through required. Every other string defaults to empty and every list to an empty
 * array, so a reader sets only what its format has. The dates alone are nullable, telling an
 * absent date from a real one.
 */
using Qualelia.Infrastructure;

namespace Qualelia.Core.Import;

/// <summary>
/// Everything read from an export: its items, and what of it was not read.
/// </summary>
public sealed record ExportContents(IReadOnlyList<ExportItem> Items, IReadOnlyList<ExportOmission> Unread);

/// <summary>
/// One entry of an export.
/// </summary>
public sealed class ExportItem
{
    public required string Title { get; init; }

    /// <summary>
    /// The group folders above the entry in the source export, topmost first.
    /// </summary>
    public IReadOnlyList<string> Folder { get; init; } = Array.Empty<string>();

    /// <summary>
    /// When it was made, <c>null</c> where the source does not record one.
    /// </summary>
    public DateTimeOffset? Created { get; init; }

    /// <summary>
    /// When it was last changed, <c>null</c> where the source does not record one.
    /// </summary>
    public DateTimeOffset? Modified { get; init; }

    /// <summary>
    /// Empty where a reader sets none, as are the password and notes below.
    /// </summary>
    public string Username { get; init; } = string.Empty;

    public string Password { get; init; } = string.Empty;

    public IReadOnlyList<string> Urls { get; init; } = Array.Empty<string>();

    public string Notes { get; init; } = string.Empty;

    /// <summary>
    /// Ordinary extra fields, in the order they are kept in.
    /// </summary>
    public IReadOnlyList<ExportField> Fields { get; init; } = Array.Empty<ExportField>();

    /// <summary>
    /// The entry's tags.
    /// </summary>
    public IReadOnlyList<string> Tags { get; init; } = Array.Empty<string>();

    /// <summary>
    /// The TOTP secret as the source format holds it, possibly empty.
    /// </summary>
    public string Totp { get; init; } = string.Empty;

    /// <summary>
    /// The passkeys the source format held for this entry.
    /// </summary>
    public IReadOnlyList<ExportPasskey> Passkeys { get; init; } = Array.Empty<ExportPasskey>();

    /// <summary>
    /// Its attachments.
    /// </summary>
    public IReadOnlyList<ExportAttachment> Attachments { get; init; } = Array.Empty<ExportAttachment>();

    public IReadOnlyList<ExportVersion> History { get; init; } = Array.Empty<ExportVersion>();

    /// <summary>
    /// What of the entry was not read.
    /// </summary>
    public IReadOnlyList<ExportOmission> Omitted { get; init; } = Array.Empty<ExportOmission>();

    /// <summary>
    /// Only the title, so formatting an item as text never shows its username, password or other
    /// fields.
    /// </summary>
    public override string ToString() => Title;
}
