/*
 * A vault's hardware key factor: one challenge-response device and the slot that answers for the
 * vault. Respond hands the vault's challenge to the device; IsConnected asks whether a device
 * with that slot is attached now.
 */
namespace Qualelia.Core.HardwareKeys;

/// <summary>One slot of a challenge-response hardware key, as a vault's key factor.</summary>
public sealed class HardwareKey(IChallengeResponseDevice device, int slot)
{
    /// <summary>The slot, 1 or 2.</summary>
    public int Slot { get; } = slot is 1 or 2 ? slot : throw new ArgumentOutOfRangeException(nameof(slot));

    /// <summary>Raised when the key waits for a touch.</summary>
    public event EventHandler? TouchNeeded;

    /// <summary>Whether a key holding this slot is attached.</summary>
    public bool IsConnected()
    {
        try
        {
            return device.Find().Any(key => key.Slots.Contains(Slot));
        }
        catch (HardwareKeyException)
        {
            return false;
        }
    }

    /// <summary>The key's answer to <paramref name="challenge"/>.</summary>
    public byte[] Respond(byte[] challenge) =>
        device.Respond(Slot, challenge, () => TouchNeeded?.Invoke(this, EventArgs.Empty), CancellationToken.None);
}
