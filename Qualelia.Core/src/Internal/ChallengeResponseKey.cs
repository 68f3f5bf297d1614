/*
 * Lets KeePassLib use a hardware key as a challenge-response user key, with no static key data and
 * each challenge forwarded to the factor's Respond.
 */
using KeePassLib.Keys;
using Qualelia.Core.HardwareKeys;

namespace Qualelia.Core.Internal;

/// <summary>
/// Carries a challenge-response factor into KeePassLib's key derivation.
/// </summary>
internal sealed class ChallengeResponseKey(HardwareKey factor) : IChallengeResponseUserKey
{
    internal HardwareKey Factor { get; } = factor;

    public KeePassLib.Security.ProtectedBinary? KeyData => null;

    public byte[] GetResponse(byte[] pbChallenge) => Factor.Respond(pbChallenge);
}
