/*
 * A version of the form major.minor.patch with an optional "-prerelease" tail and "+build"
 * metadata, ordered as semantic versioning orders them: numbers first, then a release above any
 * of its prereleases, prerelease identifiers compared numerically or ordinally. Build metadata is
 * dropped.
 */
namespace Qualelia.Infrastructure;

/// <summary>A parsed semantic version, such as 1.4.0 or 2.0.0-beta.2.</summary>
public sealed class SemanticVersion : IComparable<SemanticVersion>, IEquatable<SemanticVersion>
{
    private SemanticVersion(int major, int minor, int patch, string? prerelease)
    {
        Major = major;
        Minor = minor;
        Patch = patch;
        Prerelease = prerelease;
    }

    public int Major { get; }
    public int Minor { get; }
    public int Patch { get; }

    /// <summary>The part after '-', or <c>null</c> for a release.</summary>
    public string? Prerelease { get; }

    /// <summary>
    /// Accepts surrounding whitespace and an optional leading v or V. Build metadata after '+' is
    /// cut off before '-' is looked for, so "1.0.0+build-7" parses with no prerelease. The core
    /// needs exactly three parts of ASCII digits that fit an int, so "1.2" and "1.2.x" fail while
    /// "01" reads as 1; "v2.0.0-beta.2+abc" gives 2, 0, 0 and "beta.2".
    /// </summary>
    public static bool TryParse(string? text, out SemanticVersion version)
    {
        version = null!;
        if (string.IsNullOrWhiteSpace(text))
            return false;
        string s = text.Trim();
        if (s.StartsWith('v') || s.StartsWith('V'))
            s = s[1..];
        int plus = s.IndexOf('+');
        if (plus >= 0)
            s = s[..plus];
        string? prerelease = null;
        int dash = s.IndexOf('-');
        if (dash >= 0)
        {
            prerelease = s[(dash + 1)..];
            s = s[..dash];
            // Each dot-separated prerelease identifier must be non-empty and hold only ASCII
            // letters, digits and hyphens, so "1.0.0-" and "1.0.0-rc..1" fail.
            if (prerelease.Length == 0 || prerelease.Split('.').Any(p => p.Length == 0 || !p.All(c => char.IsAsciiLetterOrDigit(c) || c == '-')))
                return false;
        }
        string[] parts = s.Split('.');
        if (parts.Length != 3)
            return false;
        var numbers = new int[3];
        for (int i = 0; i < 3; i++)
        {
            // The digit check keeps out signs and spaces that int.TryParse would otherwise take,
            // such as "+1".
            if (parts[i].Length == 0 || !parts[i].All(char.IsAsciiDigit) || !int.TryParse(parts[i], out numbers[i]))
                return false;
        }
        version = new SemanticVersion(numbers[0], numbers[1], numbers[2], prerelease);
        return true;
    }

    public int CompareTo(SemanticVersion? other)
    {
        if (other is null)
            return 1;
        int c = Major.CompareTo(other.Major);
        if (c == 0) c = Minor.CompareTo(other.Minor);
        if (c == 0) c = Patch.CompareTo(other.Patch);
        if (c != 0)
            return c;
        // A release ranks above its prereleases: for 1.0.0 against 1.0.0-rc this gives 1 - 0 = 1,
        // and 0 when both are releases.
        if (Prerelease is null || other.Prerelease is null)
            return (Prerelease is null ? 1 : 0) - (other.Prerelease is null ? 1 : 0);
        string[] mine = Prerelease.Split('.'), theirs = other.Prerelease.Split('.');
        for (int i = 0; i < Math.Min(mine.Length, theirs.Length); i++)
        {
            bool a = long.TryParse(mine[i], out long x), b = long.TryParse(theirs[i], out long y);
            // A numeric identifier ranks below any alphanumeric one, and two numeric ones compare
            // by value, so beta.2 comes before beta.11.
            c = a && b ? x.CompareTo(y) : a ? -1 : b ? 1 : string.CompareOrdinal(mine[i], theirs[i]);
            if (c != 0)
                return c;
        }
        // When every shared identifier matches, the longer list ranks higher, so alpha comes
        // before alpha.1.
        return mine.Length.CompareTo(theirs.Length);
    }

    /// <summary>
    /// Equality follows CompareTo, so versions that differ only in build metadata, which TryParse
    /// drops, are equal.
    /// </summary>
    public bool Equals(SemanticVersion? other) => CompareTo(other) == 0;
    public override bool Equals(object? obj) => obj is SemanticVersion other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Major, Minor, Patch, Prerelease);

    public static bool operator <(SemanticVersion a, SemanticVersion b) => a.CompareTo(b) < 0;
    public static bool operator >(SemanticVersion a, SemanticVersion b) => a.CompareTo(b) > 0;
    public static bool operator <=(SemanticVersion a, SemanticVersion b) => a.CompareTo(b) <= 0;
    public static bool operator >=(SemanticVersion a, SemanticVersion b) => a.CompareTo(b) >= 0;

    public override string ToString() =>
        Prerelease is null ? $"{Major}.{Minor}.{Patch}" : $"{Major}.{Minor}.{Patch}-{Prerelease}";
}
