/*
 * What a person is asked before a project profile's variables go into a program's environment:
 * who asks, the project and profile, the command and the folder it runs in, the keys, and the items
 * the values come from.
 */
namespace Qualelia.Core.Approval;

/// <summary>An env release as the person sees it.</summary>
public sealed record EnvReleasePrompt
{
    public required string Client { get; init; }

    public string? Label { get; init; }

    public required RequesterIdentity Identity { get; init; }

    public required string Project { get; init; }

    public required string Profile { get; init; }

    /// <summary>The command line, quoted where an argument needs it.</summary>
    public required string Command { get; init; }

    public required string Directory { get; init; }

    public IReadOnlyList<string> Keys { get; init; } = [];

    /// <summary>The lines of the project's env file the caller sent.</summary>
    public IReadOnlyList<string> FileLines { get; init; } = [];

    /// <summary>The items the values come from, as shown.</summary>
    public IReadOnlyList<string> Entries { get; init; } = [];

    /// <summary>The prompt for <paramref name="client"/> asking for <paramref name="resolved"/> to run <paramref name="command"/>.</summary>
    public static EnvReleasePrompt For(string? client, string? label, EnvResolved resolved, IReadOnlyList<string> command,
        string directory, IReadOnlyList<string> fileLines)
    {
        ArgumentNullException.ThrowIfNull(resolved);
        var safeClient = client is { Length: > 0 } ? EntryNameSanitizer.Sanitize(client, 64).Text : "a program";
        var safeLabel = label is { Length: > 0 } ? EntryNameSanitizer.Sanitize(label, 64).Text : null;
        return new EnvReleasePrompt
        {
            Client = safeClient,
            Label = safeLabel,
            Identity = RequesterIdentity.Current(safeClient, safeLabel),
            Project = EntryNameSanitizer.Sanitize(resolved.Project, EntryNameSanitizer.MaximumLength).Text,
            Profile = EntryNameSanitizer.Sanitize(resolved.Profile ?? string.Empty, EntryNameSanitizer.MaximumLength).Text,
            Command = DisplayTextSanitizer.Sanitize(CommandLine(command), DisplayTextSanitizer.MaximumLength).Text,
            Directory = DisplayTextSanitizer.Sanitize(directory ?? string.Empty, DisplayTextSanitizer.MaximumLength).Text,
            Keys = [.. resolved.Variables.Select(static variable => EntryNameSanitizer.Sanitize(variable.Key, EntryNameSanitizer.MaximumLength).Text)],
            FileLines = [.. (fileLines ?? []).Select(static line => DisplayTextSanitizer.Sanitize(line, 256).Text)],
            Entries = [.. resolved.Entries.Select(ApprovalPrompt.Shown)],
        };
    }

    /// <summary>An argument vector as one line, each argument quoted where a shell would split or expand it.</summary>
    public static string CommandLine(IReadOnlyList<string> command)
    {
        ArgumentNullException.ThrowIfNull(command);
        return string.Join(' ', command.Select(static argument =>
            argument.Length > 0 && argument.All(static c => char.IsAsciiLetterOrDigit(c) || "-_./=:@%+,".Contains(c))
                ? argument
                : "'" + argument.Replace("'", "'\\''") + "'"));
    }
}
