/*
 * Which names qualelia gives things inside a vault: group and entry names chosen by code (such as
 * browser pairings) and attachment names. Reasons are lowercase clauses.
 */
namespace Qualelia.Core;

/// <summary>Names qualelia writes into a vault.</summary>
public static class VaultNameRules
{
    /// <summary>The longest attachment name.</summary>
    public const int MaximumAttachmentName = 255;

    /// <summary>Whether <paramref name="name"/> may name a group or an entry; the message names the parameter.</summary>
    public static bool IsValidName(string name, string paramName, out string? reason)
    {
        reason = string.IsNullOrWhiteSpace(name) ? $"{paramName} is empty"
            : name.Trim().Length != name.Length ? $"{paramName} starts or ends with a space"
            : name.Any(char.IsControl) ? $"{paramName} holds a control character"
            : name.Contains('/') ? $"{paramName} holds '/', which separates groups"
            : null;
        return reason is null;
    }

    /// <summary>Whether <paramref name="name"/> may name an attachment.</summary>
    public static bool IsValidAttachmentName(string name, out string reason)
    {
        reason = string.IsNullOrWhiteSpace(name) ? "the name is empty"
            : name.Length > MaximumAttachmentName ? $"the name is longer than {MaximumAttachmentName} characters"
            : name.Any(char.IsControl) ? "the name holds a control character"
            : name.IndexOfAny(['/', '\\']) >= 0 ? "the name holds a path separator"
            : name is "." or ".." ? "the name is a folder's"
            : string.Empty;
        return reason.Length == 0;
    }
}
