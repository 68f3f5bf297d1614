/*
 * Where a project's own items live ("env/<project>", one home item per stage titled by the stage),
 * and which names a project and a variable may take. A variable is a custom field named like an
 * environment variable; names qualelia and KeePassXC keep for themselves are no variables.
 */
using System.Text.RegularExpressions;

namespace Qualelia.Core;

/// <summary>Names and places of projects, stages and variables.</summary>
public static partial class EnvConvention
{
    /// <summary>Prefixes of custom fields that tools keep for themselves.</summary>
    private static readonly string[] _reserved = ["QUALELIA_", "KPEX_", "KPXC_", "_ETM_"];

    [GeneratedRegex("^[A-Za-z_][A-Za-z0-9_]*$")]
    private static partial Regex KeyShape();

    /// <summary>The group holding a project's home items.</summary>
    public static string GroupPath(string project) => "env/" + project;

    /// <summary>Whether <paramref name="groupPath"/> is the group of <paramref name="project"/>'s home items.</summary>
    public static bool IsHomeGroup(string groupPath, string project) =>
        string.Equals(groupPath, GroupPath(project), StringComparison.Ordinal);

    /// <summary>Whether <paramref name="project"/> is a name a project can take.</summary>
    public static bool IsValidProject(string project, out string reason) =>
        ProjectTag.TryFor(project, string.Empty, out _, out reason);

    /// <summary>Whether a field of this name is read as a variable.</summary>
    public static bool IsEnvNamedField(string name) =>
        name.Length <= FieldNameRules.MaximumLength && KeyShape().IsMatch(name)
        && !_reserved.Any(prefix => name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));

    /// <summary>Whether <paramref name="key"/> may be written as a variable of a project's home item.</summary>
    public static bool IsHomeVariableName(string key) => IsEnvNamedField(key) && !FieldNameRules.IsStandard(key);

    /// <summary>Whether <paramref name="key"/> is a variable name that may be written, and why not.</summary>
    public static bool IsValidKey(string key, out string? reason)
    {
        reason = key switch
        {
            null or "" => "a variable needs a name",
            _ when FieldNameRules.IsStandard(key) => $"'{key}' is named like one of the standard fields",
            _ when !KeyShape().IsMatch(key) => $"'{key}' is not a variable name: letters, digits and '_', not starting with a digit",
            _ when key.Length > FieldNameRules.MaximumLength => $"a variable name is at most {FieldNameRules.MaximumLength} characters",
            _ when !IsEnvNamedField(key) => $"'{key}' starts with a prefix tools keep for themselves",
            _ => null,
        };
        return reason is null;
    }
}
