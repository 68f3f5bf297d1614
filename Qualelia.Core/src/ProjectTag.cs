/*
 * Reads and writes the tag that makes an item a member of a project's environment:
 * "env:<project>" puts an item in the project's dev stage, "env:<project>:<environment>" in that
 * environment. Any other tag is no project tag; one that starts with "env:" but does not read is
 * malformed.
 */
namespace Qualelia.Core;

/// <summary>One tag, read as a project membership.</summary>
public sealed record ProjectTag(ProjectTagKind Kind, string Tag, string? Project, string? Environment)
{
    /// <summary>Why a malformed tag does not read, or null.</summary>
    public string? Problem { get; init; }

    public const string Prefix = "env:";

    /// <summary>The longest project or environment name a tag takes.</summary>
    public const int NameLength = 64;

    /// <summary>Whether the tag puts its item under a project, read or not, so agent requests for it are asked live.</summary>
    public bool Protects => Kind != ProjectTagKind.None;

    /// <summary>What <paramref name="tag"/> says about project membership.</summary>
    public static ProjectTag Read(string tag)
    {
        ArgumentNullException.ThrowIfNull(tag);
        if (!tag.StartsWith(Prefix, StringComparison.Ordinal))
        {
            return new ProjectTag(ProjectTagKind.None, tag, null, null);
        }

        var parts = tag[Prefix.Length..].Split(':');
        return parts.Length <= 2 && IsName(parts[0]) && (parts.Length == 1 || IsStage(parts[1]))
            ? new ProjectTag(ProjectTagKind.Member, tag, parts[0], parts.Length == 2 ? parts[1] : "dev")
            : new ProjectTag(ProjectTagKind.Malformed, tag, null, null)
            {
                Problem = parts.Length > 2 ? "it has more than one ':' after the project"
                    : !IsName(parts[0]) ? $"a project's name is 1 to {NameLength} letters, digits, '.', '_' or '-'"
                    : $"a stage's name is 1 to {NameLength} lower-case letters, digits, '.', '_' or '-'",
            };
    }

    /// <summary>The tag for <paramref name="project"/> and <paramref name="environment"/> (empty for the whole project).</summary>
    public static bool TryFor(string project, string environment, out string tag, out string problem)
    {
        tag = string.Empty;
        if (!IsName(project))
        {
            problem = $"a project's name is 1 to {NameLength} letters, digits, '.', '_' or '-'";
            return false;
        }

        if (!string.IsNullOrEmpty(environment) && !IsStage(environment))
        {
            problem = $"an environment's name is 1 to {NameLength} lower-case letters, digits, '.', '_' or '-'";
            return false;
        }

        tag = string.IsNullOrEmpty(environment) ? Prefix + project : Prefix + project + ":" + environment;
        problem = string.Empty;
        return true;
    }

    /// <summary>A stage's name is a name in lower case (what is typed for one is lower-cased).</summary>
    private static bool IsStage(string name) => IsName(name) && !name.Any(char.IsUpper);

    private static bool IsName(string? name) =>
        name is { Length: > 0 and <= NameLength } && name.All(static c => char.IsLetterOrDigit(c) || c is '.' or '_' or '-');
}
