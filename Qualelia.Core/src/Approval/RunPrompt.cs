/*
 * What a person is asked before an agent runs a command with values filled in: who asks, the
 * program and the command line, the folder, the profile, the agent's reason, and each variable with
 * the item and field that fills it.
 */
namespace Qualelia.Core.Approval;

/// <summary>A run as the person sees it.</summary>
public sealed record RunPrompt
{
    public required string Client { get; init; }

    public string? Label { get; init; }

    public required RequesterIdentity Identity { get; init; }

    /// <summary>The program the command starts, as resolved.</summary>
    public string? Program { get; init; }

    public required string Command { get; init; }

    public string? Directory { get; init; }

    public string? Profile { get; init; }

    public required string Reason { get; init; }

    public bool ReasonWasTruncated { get; init; }

    public bool ReasonWasAltered { get; init; }

    public IReadOnlyList<RunPromptVariable> Variables { get; init; } = [];

    /// <summary>The prompt for <paramref name="client"/> asking to run <paramref name="command"/>.</summary>
    public static RunPrompt For(string? client, string? label, string? program, IReadOnlyList<string> command, string? directory,
        string? profile, string reason, IReadOnlyList<RunPromptVariable> variables)
    {
        reason ??= string.Empty;
        var sanitized = EntryNameSanitizer.SanitizeProse(reason, ApprovalPrompt.ReasonLength);
        var safeClient = client is { Length: > 0 } ? EntryNameSanitizer.Sanitize(client, 64).Text : "an unnamed agent";
        var safeLabel = label is { Length: > 0 } ? EntryNameSanitizer.Sanitize(label, 64).Text : null;
        return new RunPrompt
        {
            Client = safeClient,
            Label = safeLabel,
            Identity = RequesterIdentity.Current(safeClient, safeLabel),
            Program = program is null ? null : DisplayTextSanitizer.Sanitize(program, DisplayTextSanitizer.MaximumLength).Text,
            Command = DisplayTextSanitizer.Sanitize(EnvReleasePrompt.CommandLine(command), DisplayTextSanitizer.MaximumLength).Text,
            Directory = directory is null ? null : DisplayTextSanitizer.Sanitize(directory, DisplayTextSanitizer.MaximumLength).Text,
            Profile = profile,
            Reason = sanitized.Text,
            ReasonWasTruncated = reason.Length > ApprovalPrompt.ReasonLength,
            ReasonWasAltered = sanitized.WasAltered,
            Variables = [.. variables ?? []],
        };
    }
}
