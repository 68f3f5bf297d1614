/*
 * Bundles what a health reading sees, with the environment passed as a lookup function so a
 * reading works from given values rather than the machine. IsThisCopy decides whether a path is
 * the running qualelia by comparing canonical paths, first directly and then through a link target.
 */
using System;
using Qualelia.Core.Clients;

namespace Qualelia.Core.Health;

/// <summary>Everything a health reading needs to see, passed rather than read off the machine.</summary>
public sealed record HealthScope(
    McpClientMachine Machine,
    Func<string, string?> Environment,
    string? NamedVault,

    /// <summary>The running executable, if known.</summary>
    string? ProcessPath,

    /// <summary>The application image being read, if any.</summary>
    McpAppImage? AppImage) {
    /// <summary>
    /// Where this qualelia's data lives, from <c>QUALELIA_HOME</c>; null when that is unset or empty.
    /// </summary>
    public string? Home => Environment("QUALELIA_HOME") is { Length: > 0 } value ? value : null;

    /// <summary>
    /// Whether a path is this qualelia: the running executable itself, or a link whose
    /// target is the running executable or the application image.
    /// </summary>
    internal bool IsThisCopy(string path) {
        var running = ProcessPath;
        // Without a non-empty process path, nothing counts as this copy. A link counts when its
        // target program is the executable or, when an image is set, the image file.
        return running is { Length: > 0 }
            && (Same(path, running)
                || HealthCheck.LinkTarget(path, Machine.Platform) is { } target
                    && (Same(target.Program, running) || AppImage is { } image && Same(target.Program, image.Image)));
    }

    /// <summary>
    /// Both sides are made canonical and compared with PathIdentity.Comparison, so different
    /// spellings of one path match.
    /// </summary>
    static bool Same(string left, string right) =>
        string.Equals(PathIdentity.Canonical(left), PathIdentity.Canonical(right), PathIdentity.Comparison);
}
