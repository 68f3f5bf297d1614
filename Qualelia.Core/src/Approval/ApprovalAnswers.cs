using Qualelia.Core.Audit;

namespace Qualelia.Core.Approval;

/// <summary>Approval-layer helpers exposing safe reveal and public log meanings for private answers.</summary>
public static class ApprovalAnswers
{
    /// <summary>Whether this answer may reveal a secret. Every other answer exists to be looped on.</summary>
    public static bool Releases(this ApprovalAnswer answer) => answer == ApprovalAnswer.ApprovedOnce;

    /// <summary>The public method shown in the log for a non-release answer; a released answer has its own.</summary>
    public static AuditMethod ToAuditMethod(this ApprovalAnswer answer) => answer switch
    {
        ApprovalAnswer.Denied => AuditMethod.Prompt,
        ApprovalAnswer.TimedOut => AuditMethod.TimedOut,
        ApprovalAnswer.Cancelled => AuditMethod.Cancelled,
        ApprovalAnswer.Busy => AuditMethod.Busy,
        // The cool-down is qualelia's own last stand against a repeat that is blocked too fast
        // to ever reach a prompt, so the log marks it as what it is rather than as a failed ask.
        ApprovalAnswer.Cooldown => AuditMethod.Cooldown,
        ApprovalAnswer.NoChannel => AuditMethod.NoApprover,
        _ => AuditMethod.Failed,
    };
}
