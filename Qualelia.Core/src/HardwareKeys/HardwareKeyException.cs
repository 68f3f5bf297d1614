/*
 * Wraps a hardware-key failure as a VaultException and keeps its HardwareKeyFailure value, so
 * callers can report that failure on its own terms.
 */
namespace Qualelia.Core.HardwareKeys;

/// <summary>A hardware-key operation qualelia can explain rather than mask as a wrong master key.</summary>
public sealed class HardwareKeyException : VaultException
{
    /// <summary>
    /// Both constructors set Failure once, and nothing changes it afterwards.
    /// </summary>
    public HardwareKeyException(HardwareKeyFailure failure, string message) : base(message)
    {
        Failure = failure;
    }

    /// <summary>Construct a recoverable hardware-key diagnostic.</summary>
    public HardwareKeyException(HardwareKeyFailure failure, string message, Exception innerException)
        : base(message, innerException) => Failure = failure;

    /// <summary>What the local adapter could observe.</summary>
    public HardwareKeyFailure Failure { get; }
}
