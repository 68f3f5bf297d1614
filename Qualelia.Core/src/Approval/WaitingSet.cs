namespace Qualelia.Core.Approval;

/// <summary>A prompt currently awaiting a response, with how much of its time window is left.</summary>
public sealed record WaitingSet(SetPrompt Prompt, TimeSpan Remaining);
