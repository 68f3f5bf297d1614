/*
 * The script a Linux command link is: a shell script naming the version that wrote it and the
 * program it starts, with "cli" after an AppImage. TryRead takes back only what Text writes.
 */
using Qualelia.Infrastructure;

namespace Qualelia.Core.Linking;

/// <summary>Writes and reads the link script.</summary>
public static class CliLinkScript
{
    private const string Shebang = "#!/bin/sh";
    private const string Marker = "# qualelia-link ";

    /// <summary>The script that starts <paramref name="target"/>.</summary>
    public static string Text(CliTarget target, SemanticVersion version) =>
        $"{Shebang}\n{Marker}{version}\nexec {Quote(target.Program)}{(target.ThroughAppImage ? " cli" : "")} \"$@\"\n";

    /// <summary>The target and version of a script <see cref="Text"/> wrote; false for anything else.</summary>
    public static bool TryRead(string text, out CliTarget target, out SemanticVersion? version)
    {
        target = null!;
        version = null;
        var lines = text.Split('\n');
        if (lines is not [Shebang, var marked, var exec, ..] || !marked.StartsWith(Marker, StringComparison.Ordinal)
            || !exec.StartsWith("exec '", StringComparison.Ordinal) || !exec.EndsWith(" \"$@\"", StringComparison.Ordinal))
            return false;

        // The quoted program runs to the last closing quote; what follows is " cli" or nothing.
        var words = exec["exec ".Length..^" \"$@\"".Length];
        var appImage = words.EndsWith("' cli", StringComparison.Ordinal);
        var quoted = appImage ? words[..^" cli".Length] : words;
        if (quoted.Length < 2 || quoted[^1] != '\'')
            return false;

        target = new(quoted[1..^1].Replace("'\\''", "'", StringComparison.Ordinal), appImage);
        version = SemanticVersion.TryParse(marked[Marker.Length..], out var parsed) ? parsed : null;
        return true;
    }

    private static string Quote(string value) => "'" + value.Replace("'", "'\\''", StringComparison.Ordinal) + "'";
}
