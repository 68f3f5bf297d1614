/*
 * Raises the vault's key derivation to qualelia's own settings (the key-derivation advice of the
 * recommendations page), so once saved its password is guarded as a new vault's is.
 */
using Qualelia.Core.Internal;

namespace Qualelia.Core;

public sealed partial class Vault
{
    /// <summary>Raises the key derivation to <see cref="VaultKeyDerivation.Strengthened"/>; false when it already was as strong. The caller saves.</summary>
    public bool StrengthenKeyDerivation()
    {
        var now = KeyDerivation;
        if (!now.IsWeakerThanQualelias) return false;
        Live.KdfParameters = KeePassInterop.KdfOf(now.Strengthened);
        return true;
    }
}
