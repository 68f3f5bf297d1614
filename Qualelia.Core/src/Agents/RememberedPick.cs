namespace Qualelia.Core.Agents;

/// <summary>
/// 覚えた選び。案・名・欄・項目を持つ。
/// </summary>
public sealed record RememberedPick(string Agent, string Name, string Field, string Item);
