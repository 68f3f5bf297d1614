/*
 * Raises the vault's key derivation to qualelia's own settings (the key-derivation advice of the
 * recommendations page) and writes the vault, so its password is guarded as a new vault's is.
 */
using Qualelia.Core.Internal;

namespace Qualelia.Core;

public sealed partial class Vault
{
    /// <summary>Raises the key derivation to <see cref="VaultKeyDerivation.Strengthened"/> and saves; false when it already was as strong.</summary>
    public bool StrengthenKeyDerivation()
    {
        var now = KeyDerivation;
        if (!now.IsWeakerThanQualelias) return false;
        Live.KdfParameters = KeePassInterop.KdfOf(now.Strengthened);
        Save();
        return true;
    }
}
