/*
 * Pairs a vault session with the title shown for it, which ToString returns.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Qualelia.App.Session;

namespace Qualelia.App.ViewModels;

internal sealed record VaultChoice(string Title, AppVaultSession Vault)
{
    public override string ToString() => Title;
}
