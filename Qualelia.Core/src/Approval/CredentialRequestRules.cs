/*
 * The checks on a credential request that do not need the vault: an item named, a field the
 * protocol knows, an attachment name that fits, and a stated reason of a sensible length.
 */
namespace Qualelia.Core.Approval;

/// <summary>What a credential request must be before it reaches the vault.</summary>
public static class CredentialRequestRules
{
    public const int EntryLength = 1024;
    public const int AttachmentLength = 255;
    public const int ReasonLength = 4096;

    /// <summary>The first problem with a request for <paramref name="field"/> of <paramref name="entry"/>, or null.</summary>
    public static CredentialRequestProblem? Check(string entry, string field, string reason) => Check(entry, field, null, reason);

    /// <summary>The first problem with a request for <paramref name="field"/> or <paramref name="attachment"/> of <paramref name="entry"/>, or null.</summary>
    public static CredentialRequestProblem? Check(string entry, string field, string? attachment, string reason)
    {
        if (string.IsNullOrWhiteSpace(entry) || entry.Length > EntryLength)
        {
            return new CredentialRequestProblem(entry ?? string.Empty, $"an item's name or path, at most {EntryLength} characters", nameof(entry));
        }

        if (attachment is null && (field is null || !CredentialFields.IsRequestable(field)))
        {
            return new CredentialRequestProblem(field ?? string.Empty, "password, username, url, notes, totp, or a custom field's name", nameof(field));
        }

        if (attachment is not null && (attachment.Length is 0 or > AttachmentLength || attachment.Any(char.IsControl)))
        {
            return new CredentialRequestProblem(attachment, $"an attachment's name, at most {AttachmentLength} characters", nameof(attachment));
        }

        if (string.IsNullOrWhiteSpace(reason) || reason.Length > ReasonLength)
        {
            return new CredentialRequestProblem(reason ?? string.Empty, $"a reason the person can read, at most {ReasonLength} characters", nameof(reason));
        }

        return null;
    }
}
