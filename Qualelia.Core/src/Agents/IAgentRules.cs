/*
 * Gives every caller one shape for reading agent rules and, where allowed, changing them. Its
 * default members refuse every change, so an implementation that only reads inherits that refusal.
 * Fixed wraps one AgentRules value and answers every read with it. Defaults and Of hand that
 * wrapper out, so rules obtained through them can be read, but TryChange and TryDropRetiredFills
 * on them always return false, since Fixed overrides neither.
 */
using System.Diagnostics.CodeAnalysis;

namespace Qualelia.Core.Agents;

/// <summary>
/// The agent rules a qualelia process sees, and the one way to change them. The tray reads
/// and writes its file; a console without one runs the defaults of the moment; and
/// <see cref="Of"/> stands in where the rules were sealed, so a process that must not
/// change them cannot.
/// </summary>
public interface IAgentRules
{
    /// <summary>The rules, or <c>false</c> when the file is unreadable — see <see cref="Ignored"/>.</summary>
    bool TryRead([NotNullWhen(true)] out AgentRules? rules, out string problem);

    /// <summary>
    /// Why <see cref="TryRead"/> can be expected to fail, so a route may say it once rather
    /// than in every reply. Null when it cannot.
    /// </summary>
    string? Ignored => null;

    /// <summary>
    /// Applies <paramref name="change"/> to the file, against what it holds when it is read
    /// again. False when these rules cannot be changed, and say why.
    /// </summary>
    bool TryChange(Func<AgentRules, AgentRules> change, out string problem)
    {
        // An implementation that does not override this refuses every change, and the problem text
        // says so rather than staying empty.
        problem = "this qualelia process keeps no agent rules";
        return false;
    }

    /// <summary>
    /// Drops what was retired before every live answer and pick in the file, so no honoured
    /// record follows one set aside long since; false when the file cannot be rewritten or
    /// these rules have none to trim.
    /// </summary>
    bool TryDropRetiredFills(Func<bool> mayWrite, out string problem)
    {
        // False with an empty problem marks nothing to trim rather than a failed write, unlike
        // TryChange's default, which always explains itself.
        problem = string.Empty;
        return false;
    }

    /// <summary>The defaults: a tray's first ones, and what an unreadable file means.</summary>
    public static IAgentRules Defaults { get; } = new Fixed(AgentRules.Defaults);

    /// <summary>Rules no process changes: the tray with them cleared out of its file.</summary>
    public static IAgentRules Of(AgentRules rules) =>
        new Fixed(rules ?? throw new ArgumentNullException(nameof(rules)));

    /// <summary>A route's or a tool's answers read as these rules.</summary>
    private sealed class Fixed(AgentRules rules) : IAgentRules
    {
        public bool TryRead([NotNullWhen(true)] out AgentRules? read, out string problem)
        {
            // The same captured instance is handed out on every read, and problem stays empty
            // because a fixed value cannot be unreadable.
            read = rules;
            problem = string.Empty;
            return true;
        }
    }
}
