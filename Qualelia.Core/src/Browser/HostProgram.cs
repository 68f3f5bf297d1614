/*
 * Chooses the program a browser registration names, together with an optional step that must
 * succeed before the registration is written. With a Linux link, the link path is named directly.
 * Otherwise McpServerLocator finds a target, and From turns it into a HostProgram whose Prepare,
 * when the target carries a link, applies that link's client setup. Each Prepare returns null on
 * success and a message otherwise.
 */
using System.Diagnostics.CodeAnalysis;
using Qualelia.Core.Clients;
using Qualelia.Core.Linking;

namespace Qualelia.Core.Browser;

/// <summary>
/// The program a browser's registration names, and how it stops naming a dead binary.
/// </summary>
/// <param name="Path">What the registration must open.</param>
/// <param name="Prepare">
/// What puts the named file in place before the registration is written, returning an
/// explanation when it could not, or <c>null</c> where there is nothing to prepare.
/// </param>
public sealed record HostProgram(string Path, Func<string?>? Prepare = null) {
    /// <summary>What a browser's registration should name after <c>setup-app</c> ran.</summary>
    /// <remarks>
    /// With a Linux link that is <see cref="ICliLink.LinkPath" />. Everywhere else it is the
    /// binary the locator would start for an agent.
    /// </remarks>
    public static bool TryForTheApp(
        ICliLink? linuxLink, string appDirectory, McpAppImage appImage, string? pathVariable,
        [NotNullWhen(true)] out HostProgram? program, out string error) {
        if (linuxLink is not null) {
            // Prepare makes a missing or stale link before the registration names its path; Link
            // reads the link when it runs and leaves one that names this copy as it is.
            program = new(linuxLink.LinkPath, () => Linked(linuxLink));
            // This branch always succeeds and leaves error empty, and the locator is never
            // consulted.
            error = string.Empty;
            return true;
        }
        var found = McpServerLocator.TryForDesktop(appDirectory, appImage, pathVariable, out var target, out error);
        return From(found, target, out program);
    }

    /// <summary>What a browser's registration should name when set up from the command line.</summary>
    public static bool TryForTheCli(
        string processPath, McpAppImage appImage,
        [NotNullWhen(true)] out HostProgram? program, out string error)
        => From(McpServerLocator.TryForSetup(processPath, appImage, out var target, out error), target, out program);

    private static bool From(
        bool found, McpBridgeTarget? target, [NotNullWhen(true)] out HostProgram? program) {
        // A result needs both found and a non-null target. Otherwise program stays null and the
        // locator's error is what the caller sees.
        program = found && target is not null
            ? new(target.Server.Path, Prepare: target.Link is { } link
                ? () => {
                    var setup = McpClientSetup.Apply(link);
                    // Only the Done status counts as success. Any other status is reported with
                    // the link path.
                    return setup is { Status: McpSetupStatus.Done }
                        ? null
                        : $"{link.Link.LinkPath} could not be made";
                }
                : null)
            : null;
        return program is not null;
    }

    private static string? Linked(ICliLink link) {
        var result = link.Link();
        // The message uses the result's Reason first, then its Refusal, then the outcome name.
        return result.Outcome is not (CliLinkOutcome.Linked or CliLinkOutcome.AlreadyLinked)
            ? $"{link.LinkPath} could not be made: {result.Reason ?? result.Refusal?.ToString() ?? result.Outcome.ToString()}"
            : null;
    }
}
