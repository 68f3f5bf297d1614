namespace Qualelia.Core.Tokens;

/// <summary>
/// How far one record has got.
/// </summary>
public enum TokenCheck { Valid, Malformed, Unknown, Expired, Unsaved, ChangedOnDisk, Unreadable }
