namespace Qualelia.Core.HardwareKeys;

/// <summary>Why talking to a hardware key failed.</summary>
public enum HardwareKeyFailure { Failed, NotFound, MoreThanOne, SlotNotConfigured, TimedOut, Cancelled, Unavailable }
