namespace Qualelia.Core.Tokens;

/// <summary>A scoped token as the log names it: its id and the name its owner gave it.</summary>
public sealed record TokenInfo(string Id, string Name);
