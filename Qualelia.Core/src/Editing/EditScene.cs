namespace Qualelia.Core.Editing;

/// <summary>
/// The scene in which an <see cref="ItemChange"/> is applied: what the change needs beyond the
/// change and itself.
/// </summary>
public sealed record EditScene(DateTimeOffset Now);
