namespace Qualelia.Core.HardwareKeys;

/// <summary>A challenge-response hardware key.</summary>
public interface IChallengeResponseDevice
{
    /// <summary>Every attached key.</summary>
    IReadOnlyList<HardwareKeyInfo> Find();

    /// <summary>Sends the challenge to the slot and returns the response, calling
    /// touchNeeded when the key asks for a touch.</summary>
    byte[] Respond(int slot, byte[] challenge, Action touchNeeded, CancellationToken cancellationToken);
}
