/*
 * What a person is asked before an agent gets one field of one item: who asks (the client, its
 * label and the identity read from its process), which item and field, and the agent's reason.
 * Every text the agent chose is sanitised for display, and the prompt says where that altered or
 * cut it. Candidates is set when the name given was ambiguous and the person picks the item.
 */
namespace Qualelia.Core.Approval;

/// <summary>A credential ask as the person sees it.</summary>
public sealed record ApprovalPrompt
{
    /// <summary>The longest reason shown whole.</summary>
    internal const int ReasonLength = 400;

    public required string Client { get; init; }

    public string? Label { get; init; }

    public required RequesterIdentity Identity { get; init; }

    /// <summary>The item's path as shown: group and title.</summary>
    public required string Entry { get; init; }

    public required string ItemTitle { get; init; }

    public required string Field { get; init; }

    public required string Reason { get; init; }

    public bool ReasonWasTruncated { get; init; }

    public bool ReasonWasAltered { get; init; }

    public bool EntryWasAltered { get; init; }

    /// <summary>Whether the field is a protected one (a password or the like).</summary>
    public bool Protected { get; init; }

    /// <summary>The items the name given could mean, when the person is to pick one; empty otherwise.</summary>
    public IReadOnlyList<ItemCandidate> Candidates { get; init; } = [];

    /// <summary>Whether the dialog offers <c>Always allow</c>.</summary>
    public bool OffersAlways { get; init; }

    /// <summary>The prompt for <paramref name="client"/> asking for <paramref name="field"/> of <paramref name="entry"/>.</summary>
    public static ApprovalPrompt For(string? client, EntryName entry, string field, string reason, string? label)
    {
        ArgumentNullException.ThrowIfNull(entry);
        ArgumentNullException.ThrowIfNull(field);
        reason ??= string.Empty;
        var sanitized = EntryNameSanitizer.SanitizeProse(reason, ReasonLength);
        var safeClient = client is { Length: > 0 } ? EntryNameSanitizer.Sanitize(client, 64).Text : "an unnamed agent";
        var safeLabel = label is { Length: > 0 } ? EntryNameSanitizer.Sanitize(label, 64).Text : null;
        var display = Display(entry);
        return new ApprovalPrompt
        {
            Client = safeClient,
            Label = safeLabel,
            Identity = RequesterIdentity.Current(safeClient, safeLabel),
            Entry = display.Text,
            EntryWasAltered = display.WasAltered,
            ItemTitle = EntryNameSanitizer.Sanitize(entry.Title, EntryNameSanitizer.MaximumLength).Text,
            Field = EntryNameSanitizer.Sanitize(field, EntryNameSanitizer.MaximumLength).Text,
            Reason = sanitized.Text,
            ReasonWasTruncated = reason.Length > ReasonLength,
            ReasonWasAltered = sanitized.WasAltered,
        };
    }

    /// <summary>An item's path as prompts and the audit log show it.</summary>
    public static string Shown(EntryName entry) => Display(entry).Text;

    /// <summary>An item's path as shown, and whether showing it had to alter it.</summary>
    public static SanitizedName Display(EntryName entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        return EntryNameSanitizer.SanitizePath(entry.GroupPath.Length > 0 ? entry.GroupPath + "/" + entry.Title : entry.Title);
    }
}
