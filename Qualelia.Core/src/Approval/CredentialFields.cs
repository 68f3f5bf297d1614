/*
 * The fields an agent may name: the item's standard ones, the one-time code, and custom fields.
 * A custom field whose name starts with a dot is qualelia's own, which an agent may read but not
 * write.
 */
namespace Qualelia.Core.Approval;

/// <summary>Which field names a request may carry.</summary>
public static class CredentialFields
{
    /// <summary>The longest field name taken.</summary>
    public const int NameLength = 128;

    /// <summary>The standard fields, as the protocol spells them.</summary>
    public static IReadOnlySet<string> Standard { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        "password", "username", "url", "notes", "title", "totp",
    };

    /// <summary>Whether a request may name <paramref name="field"/>.</summary>
    public static bool IsRequestable(string field) => Standard.Contains(field) || IsCustom(field);

    /// <summary>Whether <paramref name="field"/> names a custom field: not a standard one, and a name a field can carry.</summary>
    public static bool IsCustom(string field) =>
        field is { Length: > 0 and <= NameLength } && !Standard.Contains(field)
        && !field.Any(char.IsControl) && field.Trim().Length == field.Length;

    /// <summary>Whether an agent may write the custom field <paramref name="field"/>.</summary>
    public static bool IsAgentCustom(string field) => IsCustom(field) && !field.StartsWith('.');
}
