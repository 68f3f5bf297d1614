/*
 * Which custom field names qualelia writes, and which names belong to KeePass's standard fields.
 * Reasons are lowercase clauses; callers capitalise or embed them.
 */
namespace Qualelia.Core;

/// <summary>Names of an entry's fields.</summary>
public static class FieldNameRules
{
    /// <summary>The longest custom field name written.</summary>
    public const int MaximumLength = 128;

    private static readonly string[] _standard = ["Title", "UserName", "Password", "URL", "Notes"];

    /// <summary>Whether <paramref name="name"/> names a standard field, in any case ("username", "Url").</summary>
    public static bool IsStandard(string name) =>
        _standard.Contains(name, StringComparer.OrdinalIgnoreCase);

    /// <summary>Whether a custom field may be written under <paramref name="name"/>.</summary>
    public static bool IsWritable(string name, out string reason)
    {
        reason = name switch
        {
            null or "" => "a field needs a name",
            _ when name.Length > MaximumLength => $"a field name is at most {MaximumLength} characters",
            _ when name.Trim().Length != name.Length => "a field name does not start or end with a space",
            _ when name.Any(char.IsControl) => "a field name holds no control characters, such as line breaks or tabs",
            _ when IsStandard(name) => $"'{name}' is one of the standard fields",
            _ when name.Contains('{') || name.Contains('}') => "a field name holds no braces, which KeePass reads as placeholders",
            _ => string.Empty,
        };
        return reason.Length == 0;
    }
}
