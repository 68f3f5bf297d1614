using System.Security.Cryptography;

namespace Qualelia.Core.Ownership;

/// <summary>Who holds a vault: each unlock is a session with an id of its own.</summary>
public static class VaultOwner
{
    /// <summary>A fresh session id: 32 lowercase hex digits nobody outside can guess.</summary>
    public static string NewSession() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
}
