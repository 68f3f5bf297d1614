namespace Qualelia.Core;

/// <summary>How a key removal ended, where the key came from, and why it was refused, if it was.</summary>
public sealed record EnvRemoval(EnvRemoveOutcome Outcome, EnvSource Source, string? Refusal);
