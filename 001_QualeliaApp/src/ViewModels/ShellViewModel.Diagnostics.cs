/*
 * The diagnostics page's authority: the one the window's vault set runs for this shell's session,
 * so the page can say whether agents are being answered and by which process.
 */
using Qualelia.App.Session;

namespace Qualelia.App.ViewModels;

internal sealed partial class ShellViewModel
{
    partial void Authoritative(ref AppAuthority? authority) =>
        authority = Vaults?.All.FirstOrDefault(vault => vault.Session == Session)?.Authority;
}
