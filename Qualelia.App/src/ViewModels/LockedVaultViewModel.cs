/*
 * Pairs a locked vault section with its unlock form; both are required and fixed at construction.
 */
namespace Qualelia.App.ViewModels;

// A neighbouring section that needs a password, together with the form for opening it in place.
internal sealed class LockedVaultViewModel : IDisposable
{
    internal LockedVaultViewModel(VaultSection vault, UnlockViewModel unlock)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(unlock);
        Vault = vault;
        Unlock = unlock;
    }

    internal VaultSection Vault { get; }

    internal UnlockViewModel Unlock { get; }

    /// <summary>
    /// Only the unlock form is disposed here; Vault is left untouched.
    /// </summary>
    public void Dispose() => Unlock.Dispose();
}
