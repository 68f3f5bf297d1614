/*
 * Turns a command-line target such as password=block into a field kind and a rule, and applies it
 * to one agent's rules. TryParse splits the target at the first '='. It looks up the left side
 * through FieldCategories.TryParseKey, which accepts only ruled kinds. It maps the right side to
 * Ask, Block, or null for settings. Apply throws on any target TryParse rejects and passes the
 * rest to AgentRules.Narrowing.
 */
namespace Qualelia.Core.Agents;

/// <summary>
/// The name of one agent rule on the command line: a field kind and what qualelia does
/// with it - like password=block.
/// </summary>
public static class AgentRuleTarget
{
    /// <summary>The rules a target may name, in a sentence the command line quotes in full.</summary>
    public const string Rules = "ask|block|settings";

    /// <summary>
    /// Reads a target - a field kind, <c>=</c>, then <c>ask</c>, <c>block</c>, or
    /// <c>settings</c> - into the kind and the rule qualelia holds for it.
    /// </summary>
    /// <remarks>
    /// The rule is null for <c>settings</c>.
    /// </remarks>
    public static bool TryParse(string target, out FieldCategory category,
        out CategoryRule? rule)
    {
        ArgumentNullException.ThrowIfNull(target);

        rule = null;
        // Splitting at the first '=' means "card=ask=x" leaves "ask=x" as the rule, which matches
        // nothing and is rejected.
        var equals = target.IndexOf('=', StringComparison.Ordinal);
        if (equals < 0 || !FieldCategories.TryParseKey(target[..equals], out category))
        {
            // An unread target defaults to the username kind, but it is never used:
            // the false tells the caller the target was not one.
            category = FieldCategory.Username;
            return false;
        }

        // The rule words match exactly and case-sensitively, so "Block" is rejected. In that case
        // the parsed kind stays in category, rule is null, and the method returns false.
        var (readable, parsed) = target[(equals + 1)..] switch
        {
            "ask" => (true, (CategoryRule?)CategoryRule.Ask),
            "block" => (true, (CategoryRule?)CategoryRule.Block),
            "settings" => (true, null),
            _ => (false, null),
        };
        rule = parsed;
        return readable;
    }

    /// <summary>Reads the target and applies it to the agent's rules, or throws where the target is not one.</summary>
    public static AgentRules Apply(AgentRules rules, string agent, string target)
    {
        ArgumentNullException.ThrowIfNull(rules);
        if (!TryParse(target, out var category, out var rule))
        {
            throw new ArgumentException(
                $"a rule is a kind of value and {AgentRuleTarget.Rules}, such as password=block");
        }

        return rules.Narrowing(agent, category, rule);
    }
}
