namespace Qualelia.Core.Agents;

/// <summary>決まった手と、その段。</summary>
public readonly record struct DecidedRule(CategoryRule Rule, RuleLevel Level);
