namespace Qualelia.Core.Agents;

/// <summary>
/// 規則ファイルの案ごとの 一行。
/// 案を <see cref="Agent"/>("*" はどの案でも) ・ 区分を <see cref="Category"/> ・ 手を <see cref="Rule"/> で持つ。
/// </summary>
public sealed record AgentCategoryRule(string Agent, FieldCategory Category, CategoryRule Rule);
