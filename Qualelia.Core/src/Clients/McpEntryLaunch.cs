/*
 * Value equality for a launch, with both the command and each argument compared ordinally and in
 * order.
 */
namespace Qualelia.Core.Clients;

/// <summary>
/// The command an entry in a configuration would start. Two are equal when they run
/// the same command with the same arguments, compared ordinally.
/// </summary>
/// <param name="Command">What it runs, verbatim — an executable or a launcher.</param>
/// <param name="Arguments">Its arguments, verbatim.</param>
public sealed record McpEntryLaunch(string Command, IReadOnlyList<string> Arguments)
{
    /// <summary>
    /// The argument lists are compared element by element, not by reference.
    /// </summary>
    public bool Equals(McpEntryLaunch? other) =>
        other is not null
        && string.Equals(Command, other.Command, StringComparison.Ordinal)
        && Arguments.SequenceEqual(other.Arguments, StringComparer.Ordinal);

    /// <summary>
    /// Only the command is hashed, so launches that differ only in their arguments collide and
    /// Equals separates them.
    /// </summary>
    public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(Command);
}
