/*
 * Outcome codes for the email sign-in flow: one poll of a pending sign-in, one verification by
 * code or link, and watching a sign-in until it stops (finishing one from a link answers with
 * SignInLinkEnd, in SignInLink.cs). No member is numbered by hand, so each enum counts from zero
 * in the order written. Its first member is what an unset value holds; for SignInConfirm that is
 * Confirmed.
 */
namespace Qualelia.Core.Account
{
    /// <summary>What one poll of a pending sign-in answered.</summary>
    public enum LoginPoll
    {
        /// <summary>
        /// Zero, so a LoginPoll that was never set reads as Waiting.
        /// </summary>
        Waiting,

        SignedIn,

        Expired,

        Failed,
    }

    /// <summary>The outcome of a verification.</summary>
    public enum SignInConfirm
    {
        /// <summary>Confirmed, by a link that carried the code or by the code itself.</summary>
        Confirmed,

        /// <summary>The service says this sign-in is no longer valid.</summary>
        Expired,

        /// <summary>The service refused the code while the sign-in is still live.</summary>
        WrongCode,

        /// <summary>The service did not answer, or did not answer in a form this
        /// client reads.</summary>
        Failed,
    }

    /// <summary>How watching a sign-in ended.</summary>
    public enum SignInEnd
    {
        /// <summary>This install holds a token.</summary>
        SignedIn,

        /// <summary>The service says the sign-in is no longer valid.</summary>
        Expired,

        /// <summary>Stopped looking; the sign-in may still be open on the service.</summary>
        Cancelled,

        Failed,
    }

}
