/*
 * What a launcher is asked to start, and how the child ended: the program, its arguments and
 * folder going in; the outcome and exit code coming back.
 */
namespace Qualelia.Core.Launch;

/// <summary>A child process to start.</summary>
public sealed record ChildStart(string Program, IReadOnlyList<string> Arguments, string? Directory);

/// <summary>How a child ended.</summary>
public sealed record ChildResult(ChildOutcome Outcome, int ExitCode);
