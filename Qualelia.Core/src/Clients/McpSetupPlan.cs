/*
 * Describes each setup step as readable text. A client command keeps two forms: the short form
 * shown to the user, with the command name and its arguments, and the full form that is actually
 * started, with the located file, its prefix and then the arguments. A link step reads as a
 * create, re-point or replace message. A plan joins its steps' lines with newlines, and a remove
 * plan with no steps reads as nothing to remove.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.Json;
using Qualelia.Core.Launch;
using Qualelia.Core.Linking;
using Qualelia.Core.Processes;

namespace Qualelia.Core.Clients;

/// <summary>One thing setup will do.</summary>
public abstract record McpSetupStep
{
    /// <summary>How the step reads.</summary>
    public abstract string Display { get; }
}

/// <summary>
/// A command that setup runs through a tool's own program.
/// </summary>
/// <param name="Program">The program that is started.</param>
/// <param name="Shown">The command as it is shown.</param>
/// <param name="Arguments">The arguments passed after the program's prefix.</param>
/// <param name="MayFail">Whether the command is allowed to fail.</param>
public sealed record McpClientCommand(
    McpClientProgram Program,
    string Shown,
    IReadOnlyList<string> Arguments,
    bool MayFail) : McpSetupStep
{
    /// <inheritdoc/>
    public override string Display => Quoted([Shown, .. Arguments]);

    /// <summary>What is started: the program's file, its prefix, then the arguments.</summary>
    public IReadOnlyList<string> Started
        => [Program.FileName, .. Program.Prefix, .. Arguments];

    /// <summary>How the started command reads.</summary>
    public string StartedDisplay => Quoted(Started);

    /// <summary>
    /// Every word is quoted on its own and the words are joined with single spaces.
    /// </summary>
    private static string Quoted(IEnumerable<string> words)
        => string.Join(' ', words.Select(Quote));

    private static string Quote(string value)
    {
        // An empty word must be quoted, or it would vanish from the displayed line.
        if (value.Length > 0 && !value.Any(c => char.IsWhiteSpace(c) || c is '"' or '\''))
        {
            return value;
        }

        // Only double quotes are escaped, as \"; a single quote only causes the word to be
        // wrapped, so it's → "it's" and say "hi" → "say \"hi\"".
        return "\"" + value.Replace("\"", "\\\"", StringComparison.Ordinal) + "\"";
    }
}

/// <summary>
/// Pointing a link at a script that starts the cli of an image.
/// </summary>
public sealed record McpBridgeLink(ICliLink Link, string Image, McpLinkChange Change, string Was) : McpSetupStep
{
    /// <inheritdoc />
    public override string Display
        => Change switch
        {
            McpLinkChange.Create => $"create {Link.LinkPath}, a script that starts {Image} cli",
            McpLinkChange.Repoint => $"re-point {Link.LinkPath} from {Was} to {Image}",
            _ => $"replace {Link.LinkPath}, which is {Was}, with a script that starts {Image} cli; the old file is kept as {Link.BackupPath}",
        };

    /// <summary>The same change, as a single word.</summary>
    public string Verb => Change switch
    {
        McpLinkChange.Create => "create",
        McpLinkChange.Repoint => "re-point",
        _ => "replace",
    };
}

/// <summary>
/// What setup will do for a tool: the action and the steps that do it.
/// </summary>
public sealed record McpSetupPlan(McpClient Client, McpSetupAction Action, IReadOnlyList<McpSetupStep> Steps)
{
    /// <summary>What the plan reads when there is nothing to remove.</summary>
    public const string NothingToRemove = "not connected; nothing to remove";

    /// <summary>Whether the plan removes a connection and has no steps.</summary>
    public bool IsNotConnected => Action == McpSetupAction.Remove && Steps.Count == 0;

    /// <summary>The steps, one per line, or <see cref="NothingToRemove"/>.</summary>
    public string Display => IsNotConnected
        ? NothingToRemove
        : string.Join('\n', Steps.Select(step => step.Display));
}
