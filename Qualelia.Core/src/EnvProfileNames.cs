/*
 * Names of a project's profiles (its environments): which names are taken, where a profile's items
 * live in the vault ("env/<project>/<profile>"), and which profiles are protected, so releasing
 * them always needs a person's live approval.
 */
namespace Qualelia.Core;

/// <summary>Rules for profile names.</summary>
public static class EnvProfileNames
{
    /// <summary>Profiles that hold what production runs on.</summary>
    private static readonly HashSet<string> Protected = new(StringComparer.OrdinalIgnoreCase) { "prod", "production", "live" };

    /// <summary>The vault group a profile's items live in.</summary>
    public static string SetName(string project, string profile) => "env/" + project + "/" + profile;

    /// <summary>Whether <paramref name="profile"/> is a name a profile can take.</summary>
    public static bool IsValid(string profile, out string? problem)
    {
        if (profile is { Length: > 0 and <= ProjectTag.NameLength } && profile.All(static c => char.IsLetterOrDigit(c) || c is '.' or '_' or '-'))
        {
            problem = null;
            return true;
        }

        problem = $"a profile's name is 1 to {ProjectTag.NameLength} letters, digits, '.', '_' or '-'";
        return false;
    }

    /// <summary>Whether <paramref name="profile"/> is one whose release a rule may never wave through.</summary>
    public static bool IsProtected(string profile) => Protected.Contains(profile);

    /// <summary>Whether releasing any of <paramref name="profiles"/> needs a person's live approval.</summary>
    public static bool RequiresLiveApproval(IReadOnlyList<string> profiles) => profiles.Any(IsProtected);
}
