namespace Qualelia.Core.Approval;

/// <summary>
/// One request waiting on its answer, exposed so the panel can render its
/// countdown and the CLI its "waiting" notice.
/// </summary>
public sealed record WaitingRequest(ApprovalPrompt Prompt, TimeSpan Remaining);
