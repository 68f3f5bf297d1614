/*
 * The view model behind the prompt that asks before a project profile's variables go into a
 * program's environment: which program, in which folder, which keys and from which items, all
 * worked out once from the EnvReleasePrompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualelia.Core.Approval;

namespace Qualelia.App.ViewModels;

internal sealed class EnvApprovalViewModel : PromptViewModel
{
    internal EnvApprovalViewModel(EnvReleasePrompt prompt) : base(prompt?.Identity)
    {
        ArgumentNullException.ThrowIfNull(prompt);
        Project = prompt.Project;
        Profile = prompt.Profile;
        Command = prompt.Command;
        Directory = prompt.Directory;
        RunName = RunApprovalViewModel.ShortCommand(prompt.Command);
        EnvKeys = [.. prompt.Keys.Select((key, i) => new EnvApprovalKey(key, i < prompt.Entries.Count ? prompt.Entries[i] : string.Empty))];
        EnvFileLines = string.Join(Environment.NewLine, prompt.FileLines);
        Entries = string.Join(", ", prompt.Entries.Distinct(StringComparer.Ordinal));
        Scrubbed = string.Empty;
    }

    internal string Project { get; }
    internal string Profile { get; }
    internal string Command { get; }
    internal string Directory { get; }
    internal string RunName { get; }
    internal IReadOnlyList<EnvApprovalKey> EnvKeys { get; }
    internal bool HasNoKeys => EnvKeys.Count == 0;
    internal string EnvFileLines { get; }
    internal string Entries { get; }
    internal string Scrubbed { get; }
    internal string Warning { get; } = "Allow only a program you started yourself.";

    /// <summary>The requester line of the details.</summary>
    internal string RequesterLine => Agent + RequesterSuffix;

    internal string Consequence =>
        $"{RunName} gets {(EnvKeys.Count == 1 ? "1 value" : EnvKeys.Count + " values")} of {Project} ({Profile}) in its environment.";

    protected override string Asks => $"Let {RunName} have the {Profile} variables of {Project}?";
}
