namespace Qualelia.Core.Agents;

/// <summary>
/// 知られている案。名(<paramref name="Name"/>)と <paramref name="Run"/> を持つ。
/// </summary>
public sealed record KnownAgent(string Name, bool Run);
