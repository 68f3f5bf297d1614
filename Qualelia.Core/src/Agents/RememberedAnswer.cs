namespace Qualelia.Core.Agents;

/// <summary>
/// 覚えた返事。案・項目・欄ごとに決めた手を持つ。
/// </summary>
public sealed record RememberedAnswer(string Agent, string Item, string Field, CategoryRule Rule);
